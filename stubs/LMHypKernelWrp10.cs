// Stand-in for the host editor's LMHypKernelWrp10 library: the editor's kernel and its wrapper of
// an object on the page. The example host (example/) sets the settings and listens to the events.
using System;

namespace LMHypKernelWrp10
{
    public class CLMKernel
    {
        public string PageLanguage = "en";
        /// <summary>Read by plug-ins as "xx-yy".</summary>
        public string ApplicationLanguage = "en-us";
        public bool JQueryMobile;
        public int UndoSteps;

        /// <summary>Raised with the object's name; may come from a worker thread.</summary>
        public event Action<string> PropertyChanged;
        public event Action<string> SizeChanged;

        public bool isjQueryMobileVersion()
        {
            return JQueryMobile;
        }

        public void GetAppliactionLanguage(out string lang)
        {
            lang = ApplicationLanguage;
        }

        /// <summary>Undo is not rebuilt: the step is only counted.</summary>
        public void PushUndoModifyObject(ref object obj, bool b)
        {
            UndoSteps++;
        }

        public void ReflectPropertyChange(string objectname)
        {
            PropertyChanged?.Invoke(objectname);
        }

        public void ReflectSizeChange(string objectname)
        {
            SizeChanged?.Invoke(objectname);
        }
    }

    public class CLMObject
    {
        private readonly CLMKernel m_kernel;
        public string objectname;
        public string dllname;
        public int w, h;
        public int floating, IsFullWidth;
        public int margin_top, margin_bottom, margin_left, margin_right;

        public CLMObject(CLMKernel kernel, string objectname, string dllname)
        {
            m_kernel = kernel;
            this.objectname = objectname;
            this.dllname = dllname;
        }

        public void GetKernel(out object kernel)
        {
            kernel = m_kernel;
        }
    }
}
