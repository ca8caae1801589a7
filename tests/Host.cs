using System;
using System.Threading;
using System.Windows.Forms;
using LMHypKernelWrp10;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvdaZo.Tests
{
    /// <summary>Does the host's part as the example does: places an object on the stubs' kernel.</summary>
    internal static class Host
    {
        public static OBJServiceCloudElement Place(CLMKernel kernel, string dllname = "EvdaZo.dll", string name = "CloudElement1")
        {
            if (!(SynchronizationContext.Current is WindowsFormsSynchronizationContext))
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            }
            CLMObject wrp = new CLMObject(kernel, name, dllname);
            OBJServiceCloudElement obj = new OBJServiceCloudElement();
            obj.Init(wrp);
            obj.GetDefaultWH(ref wrp.w, ref wrp.h);
            return obj;
        }

        /// <summary>Runs the message loop until the condition holds (10 s at most).</summary>
        public static void Pump(Func<bool> until)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!until() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(until());
        }

        /// <summary>Starts the snapshot download, runs whileLoading, and waits for the kernel's size-change notice.</summary>
        public static void ReGenerate(CLMKernel kernel, OBJServiceCloudElement obj, Action whileLoading = null)
        {
            bool done = false;
            Action<string> handler = name => done = true;
            kernel.SizeChanged += handler;
            obj.ReGenerate();
            whileLoading?.Invoke();
            Pump(() => done);
            kernel.SizeChanged -= handler;
        }
    }
}
