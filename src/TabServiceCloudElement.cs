/*
 * Lets the user pick one cloud element instance for an OBJServiceCloudElement and keeps that list
 * in step with the web service. Init and Reset fill the combo box from the list already cached on
 * the object, or else start a fetch on a background worker. The load button and closing the
 * management browser also start a fetch. Each successful fetch caches the list on the object,
 * refills the combo box and regenerates the object. A selection change records an undo step, sets
 * or clears the current element and regenerates, but only once both the init flag and the
 * list-ready flag are set, so a refill done by code is not taken as an edit.
 */
using EvdaZo.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Newtonsoft.Json;
using EvdaZo.Model;

namespace EvdaZo
{
    public partial class TabServiceCloudElement : System.Windows.Forms.UserControl
    {
        public LMHypKernelWrp10.CLMObject m_objwrp;
        public OBJServiceCloudElement m_obj;
        public LMHypKernelWrp10.CLMKernel m_kernel;
        public string lang;
        public string slang;
        /// <summary>
        /// Set by Init after FillTab returns and cleared by Reset, so selection events raised while
        /// the combo box is first filled cannot change the object.
        /// </summary>
        private bool m_blnInitDone = false;
        /// <summary>
        /// Cleared when a fetch starts and set only after the fetched list is bound, so selection
        /// events raised by that binding are ignored; a failed fetch leaves it false, and
        /// selections are then ignored until a fetch succeeds.
        /// </summary>
        private bool m_instancesListIsReady = false;
        internal System.Windows.Forms.Panel PanelName;
        internal LMWebCreatorKernelRes10.UCManageNameAndAlt UcManageNameAndAlt1;
        internal System.Windows.Forms.Panel Panel1;
        private System.Resources.ResourceManager ResMan;
        private LMWebCreatorKernelRes10.FormWebServicesBrowser m_formWebServicesBrowserField;
        private System.Windows.Forms.Button btnLoadInstances;
        private System.Windows.Forms.Button btnManage;
        private System.Windows.Forms.ComboBox cbxInstances;
        private System.Windows.Forms.Label label2;
        internal LMUtilRes10.LMShadowLine LmShadowLine1;
        private System.Windows.Forms.Label label1;
        private System.ComponentModel.BackgroundWorker bgWorkerGetInstances;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Replacing the form moves the FormClosed subscription from the old form to the new one,
        /// so a replaced form no longer triggers a reload.
        /// </summary>
        private LMWebCreatorKernelRes10.FormWebServicesBrowser m_formWebServicesBrowser
        {
            get { return m_formWebServicesBrowserField; }
            set
            {
                if (m_formWebServicesBrowserField != null)
                {
                    m_formWebServicesBrowserField.FormClosed -= FormWebServicesBrowser_FormClosed;
                }

                m_formWebServicesBrowserField = value;
                if (m_formWebServicesBrowserField != null)
                {
                    m_formWebServicesBrowserField.FormClosed += FormWebServicesBrowser_FormClosed;
                }
            }
        }

        public TabServiceCloudElement(OBJServiceCloudElement objmanage, LMHypKernelWrp10.CLMObject obj)
        {
            m_obj = objmanage;
            m_objwrp = obj;
            m_objwrp.GetKernel(out object kernel);
            m_kernel = (LMHypKernelWrp10.CLMKernel)kernel;
            m_kernel.GetAppliactionLanguage(out string applicationLanguage);
            // The application language is expected as "xx-yy"; a value without a hyphen leaves
            // languageParts with one element and the next-but-one line throws
            // IndexOutOfRangeException.
            string[] languageParts = applicationLanguage.Split('-');
            lang = languageParts[0];
            slang = languageParts[1];

            ResMan = new System.Resources.ResourceManager("EvdaZo.strings", this.GetType().Assembly);
            bgWorkerGetInstances = new System.ComponentModel.BackgroundWorker();
            bgWorkerGetInstances.DoWork += bgWorkerGetInstances_DoWork;
            bgWorkerGetInstances.RunWorkerCompleted += bgWorkerGetInstances_RunWorkerCompleted;
            
            InitializeComponent();
            // The name and alt panel is shown only for the jQuery Mobile version of the kernel.
            if (m_kernel.isjQueryMobileVersion() == false)
            {
                PanelName.Visible = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TabServiceCloudElement));
            this.PanelName = new System.Windows.Forms.Panel();
            this.UcManageNameAndAlt1 = new LMWebCreatorKernelRes10.UCManageNameAndAlt();
            this.Panel1 = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.LmShadowLine1 = new LMUtilRes10.LMShadowLine();
            this.label1 = new System.Windows.Forms.Label();
            this.cbxInstances = new System.Windows.Forms.ComboBox();
            this.btnManage = new System.Windows.Forms.Button();
            this.btnLoadInstances = new System.Windows.Forms.Button();
            this.PanelName.SuspendLayout();
            this.Panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // PanelName
            // 
            resources.ApplyResources(this.PanelName, "PanelName");
            this.PanelName.Controls.Add(this.UcManageNameAndAlt1);
            this.PanelName.Name = "PanelName";
            // 
            // UcManageNameAndAlt1
            // 
            resources.ApplyResources(this.UcManageNameAndAlt1, "UcManageNameAndAlt1");
            this.UcManageNameAndAlt1.Name = "UcManageNameAndAlt1";
            // 
            // Panel1
            // 
            resources.ApplyResources(this.Panel1, "Panel1");
            this.Panel1.Controls.Add(this.label2);
            this.Panel1.Controls.Add(this.LmShadowLine1);
            this.Panel1.Controls.Add(this.label1);
            this.Panel1.Controls.Add(this.cbxInstances);
            this.Panel1.Controls.Add(this.btnManage);
            this.Panel1.Controls.Add(this.btnLoadInstances);
            this.Panel1.Name = "Panel1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // LmShadowLine1
            // 
            resources.ApplyResources(this.LmShadowLine1, "LmShadowLine1");
            this.LmShadowLine1.Name = "LmShadowLine1";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // cbxInstances
            // 
            resources.ApplyResources(this.cbxInstances, "cbxInstances");
            this.cbxInstances.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxInstances.FormattingEnabled = true;
            this.cbxInstances.Name = "cbxInstances";
            this.cbxInstances.SelectedIndexChanged += new System.EventHandler(this.cbxInstances_SelectedIndexChanged);
            // 
            // btnManage
            // 
            resources.ApplyResources(this.btnManage, "btnManage");
            this.btnManage.Name = "btnManage";
            this.btnManage.UseVisualStyleBackColor = true;
            this.btnManage.Click += new System.EventHandler(this.btnManage_Click);
            // 
            // btnLoadInstances
            // 
            resources.ApplyResources(this.btnLoadInstances, "btnLoadInstances");
            this.btnLoadInstances.Name = "btnLoadInstances";
            this.btnLoadInstances.UseVisualStyleBackColor = true;
            this.btnLoadInstances.Click += new System.EventHandler(this.btnLoadInstances_Click);
            // 
            // TabServiceCloudElement
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.Panel1);
            this.Controls.Add(this.PanelName);
            this.Name = "TabServiceCloudElement";
            this.PanelName.ResumeLayout(false);
            this.Panel1.ResumeLayout(false);
            this.Panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        public void Reset(OBJServiceCloudElement objmanage, LMHypKernelWrp10.CLMObject obj)
        {
            // Cleared before the objects are swapped, so selection changes raised while the combo
            // box refills cannot push an undo step or regenerate the new object before Init
            // finishes.
            m_blnInitDone = false;
            m_obj = objmanage;
            m_objwrp = obj;
            Init();
        }

        /// <summary>
        /// Fills the tab, then lets selection changes act on the object.
        /// </summary>
        public void Init()
        {
            FillTab();
            m_blnInitDone = true;
        }

        private void FillTab()
        {
            // A list already fetched for this object is reused; otherwise a fetch starts unless
            // one is already running, and the combo box is filled when it completes.
            if (m_obj.m_instancesItemsFromResponse != null)
            {
                fillCbxInstances(m_obj.m_instancesItemsFromResponse);
            }
            else if (!bgWorkerGetInstances.IsBusy)
            {
                // The access token is checked on the UI thread before the worker starts, because
                // the worker's list request injects the token into its route.
                m_obj.WebService.CheckAccessToken();
                bgWorkerGetInstances.RunWorkerAsync();
            }
        }
        private void fillCbxInstances(List<CloudElement> elements)
        {
            List<CloudElementViewModel> instances = new List<CloudElementViewModel>();
            int index = 0;

            // Index 0 is a placeholder with id -1 that stands for no element; selecting it clears
            // CurrentCloudElement.
            instances.Add(new CloudElementViewModel(new EvdaZo.Model.CloudElement { id = -1 }));

            for (int i = 0; i <= elements.Count - 1; i++)
            {
                instances.Add(new CloudElementViewModel(elements[i]));
                if(m_obj.CurrentCloudElement != null ? m_obj.CurrentCloudElement.id == elements[i].id : false)
                { 
                    // The +1 skips the placeholder: with element ids 5 and 9 and a current id of
                    // 9, the list is [-1, 5, 9] and index 2 is selected. With no current element
                    // or no match the placeholder stays selected, and if ids repeat, the last
                    // match wins.
                    index = i+1;
                }

            }
            // Setting DataSource and SelectedIndex raises SelectedIndexChanged; the two flags in
            // that handler decide whether it counts as an edit.
            cbxInstances.DataSource = instances;
            cbxInstances.DisplayMember = "Name";
            cbxInstances.ValueMember = "Id";
            cbxInstances.SelectedIndex = index;
        }

        #region Button click event

        private void btnManage_Click(System.Object sender, System.EventArgs e)
        {
            m_formWebServicesBrowser = new LMWebCreatorKernelRes10.FormWebServicesBrowser(m_obj.getInstancesEditURL());
            // ShowDialog blocks until the browser closes; the FormClosed handler then reloads the
            // list to pick up changes made there, and the closed form is released.
            m_formWebServicesBrowser.ShowDialog();
            m_formWebServicesBrowser.Dispose();
        }


        private void FormWebServicesBrowser_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The IsBusy check keeps the worker from being started twice, which BackgroundWorker
            // rejects with an exception.
            if (!bgWorkerGetInstances.IsBusy)
            {
                m_obj.WebService.CheckAccessToken();
                bgWorkerGetInstances.RunWorkerAsync();
            }
        }
        #endregion

        #region Event
        #region ComboBox
        private void btnLoadInstances_Click(object sender, EventArgs e)
        {
            if (!bgWorkerGetInstances.IsBusy)
            {
                m_obj.WebService.CheckAccessToken();
                bgWorkerGetInstances.RunWorkerAsync();
            }
        }

        private void cbxInstances_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_blnInitDone && m_instancesListIsReady)
            {
                // The undo step is pushed before CurrentCloudElement changes.
                object tmp_obj = m_objwrp;
                    m_kernel.PushUndoModifyObject(ref tmp_obj, false);
                    CloudElementViewModel selected = cbxInstances.SelectedItem as CloudElementViewModel;
                    // Any id of 0 or less, including the -1 placeholder, clears the current
                    // element.
                    m_obj.CurrentCloudElement = selected.ID > 0 ? selected.GetModel() : null;
                    m_obj.ReGenerate();
            }        
            
        }
        #endregion
        #region BackgroundWorker
        private void bgWorkerGetInstances_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                // Runs on the worker thread. Any exception is swallowed and leaves e.Result null,
                // so the completion handler changes nothing and the ready flag stays false.
                m_instancesListIsReady = false;
                e.Result = m_obj.WebService.GetCloudElementElements();
            }
            catch
            {

            }
        }

        private void bgWorkerGetInstances_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                // A null result from a failed fetch keeps the previous list in the combo box and
                // the previous cached value on the object.
                if (e.Result != null)
                {
                    // The list is cached on the object, so a later FillTab, for example after
                    // Reset, reuses it without sending another request.
                    m_obj.m_instancesItemsFromResponse = e.Result as List<CloudElement>;
                    fillCbxInstances(m_obj.m_instancesItemsFromResponse);
                    m_instancesListIsReady = true;
                    m_obj.ReGenerate();
                }
            }
            catch
            {

            }
        }
        #endregion
        #endregion
    }
}
