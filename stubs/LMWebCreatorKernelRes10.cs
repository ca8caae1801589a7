// Stand-in for the host editor's LMWebCreatorKernelRes10 library: helpers, the base property
// class, the web services client (on the cloud stand-in in stubs/cloud, see README.md), the
// browser form (it shows the address: a browser is not rebuilt), and the host's controls.
using System;
using System.Net;
using System.Text;
using System.Windows.Forms;
using LMHypKernelWrp10;
using Newtonsoft.Json;

namespace LMWebCreatorKernelRes10
{
    public class VBHelpers
    {
        /// <summary>The largest rectangle of the source's proportions that fits, centred, in the destination.</summary>
        public static void GetBestFitRect(int wsrc, int hsrc, int wdst, int hdst, ref int x, ref int y, ref int w, ref int h)
        {
            double scale = Math.Min((double)wdst / wsrc, (double)hdst / hsrc);
            w = (int)Math.Round(wsrc * scale);
            h = (int)Math.Round(hsrc * scale);
            x = (wdst - w) / 2;
            y = (hdst - h) / 2;
        }
    }

    public class CLink
    {
    }

    public class ClassBasePropertiesObject
    {
        protected object m_objectbase;

        public void SetObjectBase(ref object obj)
        {
            m_objectbase = obj;
        }

        public CLink Link { get; set; } = new CLink();
        public string ToolTip { get; set; } = "";
        public string RollOver { get; set; } = "";
        public string Event_Action { get; set; } = "";
    }

    /// <summary>A service description: its routes hold {accessToken}, {pageLang} and {locale}.</summary>
    public class WebServiceDescription
    {
        public string name;
        public WebServiceRoutes route;
    }

    public class WebServiceRoutes
    {
        public string list;
        public string edit;
    }

    /// <summary>Sign-in is not rebuilt: the access token is plain.</summary>
    public class WebServicesManager
    {
        /// <summary>The services' address, from the setting CLOUD_SERVICE_URL.</summary>
        public static string ServiceAddress = Environment.GetEnvironmentVariable("CLOUD_SERVICE_URL") ?? "http://127.0.0.1:8765/";
        public string AccessToken = "local-token";
        protected string serviceName;
        protected WebServiceDescription serviceJson;
        private readonly CLMKernel m_kernel;

        public WebServicesManager(ref CLMKernel kernel)
        {
            m_kernel = kernel;
        }

        public WebServiceDescription GetService(string name)
        {
            string json = WebRequestHelper.GetRequest(ServiceAddress.TrimEnd('/') + "/services/" + name + ".json");
            return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<WebServiceDescription>(json);
        }

        public void CheckAccessToken()
        {
        }

        public string GetPageLanguage()
        {
            return m_kernel.PageLanguage;
        }

        public string InjectAccessToken(string url)
        {
            return url.Replace("{accessToken}", AccessToken);
        }

        public string InjectPageLanguage(string url)
        {
            return url.Replace("{pageLang}", GetPageLanguage());
        }

        public string InjectLocale(string url)
        {
            m_kernel.GetAppliactionLanguage(out string locale);
            return url.Replace("{locale}", locale);
        }
    }

    public static class WebRequestHelper
    {
        /// <summary>The body of an HTTP GET, or "" on any failure.</summary>
        public static string GetRequest(string url)
        {
            try
            {
                using (WebClient wc = new WebClient())
                {
                    wc.Encoding = Encoding.UTF8;
                    return wc.DownloadString(url);
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
    }

    public class FormWebServicesBrowser : Form
    {
        public FormWebServicesBrowser(string url)
        {
            Text = "Web services";
            Size = new System.Drawing.Size(480, 120);
            Controls.Add(new TextBox { Text = url, ReadOnly = true, Multiline = true, Dock = DockStyle.Fill });
        }
    }

    public class UCManageNameAndAlt : UserControl
    {
        public UCManageNameAndAlt()
        {
            Controls.Add(new Label { Text = "Name and alt (host control)", Dock = DockStyle.Fill });
        }
    }

    /// <summary>The host's options tab.</summary>
    public class UCTabOptions : UserControl
    {
        private readonly Label m_label = new Label { Dock = DockStyle.Fill };

        public UCTabOptions()
        {
            Controls.Add(m_label);
        }

        public void Init(CLMObject obj, string name)
        {
            m_label.Text = "Options of " + obj.objectname + " (" + name + ")";
        }
    }

    /// <summary>The host's position tab; the flags say which of its fields are offered.</summary>
    public class UCTabPosition : UserControl
    {
        private readonly Label m_label = new Label { Dock = DockStyle.Fill };

        public UCTabPosition()
        {
            Controls.Add(m_label);
        }

        public void InitTP(CLMObject obj, params bool[] flags)
        {
            m_label.Text = "Position of " + obj.objectname + ": " + obj.w + "x" + obj.h + ", floating " + obj.floating + ", full width " + obj.IsFullWidth
                + ", margins " + obj.margin_top + " " + obj.margin_bottom + " " + obj.margin_left + ", fields " + string.Join(" ", flags);
        }
    }
}
