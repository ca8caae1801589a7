/*
 * Fetches the list of cloud elements and builds the edit route. Both use a service description
 * that the constructor loads in the background, or that is loaded on demand if a list request
 * comes first. Both routes have the access token injected before use.
 */
using EvdaZo.Model;
using LMWebCreatorKernelRes10;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
namespace EvdaZo.WebService
{
    public class CloudElementWebService : WebServicesManager
    {
        /// <summary>
        /// Names the service and loads its description in the background.
        /// </summary>
        public CloudElementWebService(ref LMHypKernelWrp10.CLMKernel kernel) : base(ref kernel)
        {
            serviceName = "cloudelement";
            BackgroundWorker bgWorkerLoadService = new BackgroundWorker();
            bgWorkerLoadService.DoWork += LoadService_DoWork;
            bgWorkerLoadService.RunWorkerAsync();
        }

        public List<CloudElement> GetCloudElementElements()
        {
            List<CloudElement> elements = new List<CloudElement>();

            // If the background load has not yet set serviceJson, the description is fetched here
            // synchronously.
            if (serviceJson == null)
                serviceJson = GetService(serviceName);

            if (serviceJson != null)
            {
                var response = WebRequestHelper.GetRequest(InjectPageLanguage(InjectAccessToken(serviceJson.route.list)));
                // An unavailable service or an empty response yields an empty list, not null.
                if (!string.IsNullOrEmpty(response))
                {
                    elements = JsonConvert.DeserializeObject<List<CloudElement>>(response);
                }
            }

            return elements;
        }

        public string GetDefaultEditRoute()
        {
            // This is empty until the description has loaded, and it gets the locale injected
            // where the list route gets the page language.
            var route = serviceJson == null ? string.Empty : InjectLocale(InjectAccessToken(serviceJson.route.edit));
            return route;
        }

        private void LoadService_DoWork(object s, DoWorkEventArgs e)
        {
            serviceJson = GetService(serviceName);
        }
    }
}
