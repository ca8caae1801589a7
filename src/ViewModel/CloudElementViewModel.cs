/*
 * Wraps a CloudElement so the instances combo box can bind to its id and name, and returns the
 * same wrapped model through GetModel.
 */
using EvdaZo.Model;

namespace EvdaZo.ViewModel
{
    public class CloudElementViewModel
    {
        private CloudElement CloudElement;

        public CloudElementViewModel(CloudElement CloudElement)
        {
            this.CloudElement = CloudElement;
        }

        public int ID
        {
            get { return CloudElement.id; }
        }

        public string Name
        {
            get { return CloudElement.name; }
        }

        public CloudElement GetModel()
        {
            return CloudElement;
        }
    }
}
