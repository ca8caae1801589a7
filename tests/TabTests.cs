/*
 * Drives the object's Element tab and the host tabs in a real window. ShowElementTab must run
 * first in each test that uses it. It adds the shared page to a shown form, asks the object to
 * fill it, and waits for the element list. ButtonOf then finds buttons on that same page. The
 * combo box lists one leading entry for no element, then the service elements. Element position n
 * is therefore combo index n + 1.
 */
using System.Linq;
using System.Windows.Forms;
using LMHypKernelWrp10;
using LMWebCreatorKernelRes10;
using Xunit;

namespace EvdaZo.Tests
{
    /// <summary>The tabs that the host shows for the object.</summary>
    public class TabTests
    {
        private readonly CLMKernel m_kernel = new CLMKernel();
        /// <summary>
        /// Shared by ShowElementTab and ButtonOf, so buttons are found on the tab last shown.
        /// </summary>
        private readonly TabPage m_page = new TabPage();

        /// <summary>Shows the object's Element tab in a window, as the host does, and waits for the list.</summary>
        private ComboBox ShowElementTab(OBJServiceCloudElement obj)
        {
            Form form = new Form();
            TabControl tabs = new TabControl();
            tabs.TabPages.Add(m_page);
            form.Controls.Add(tabs);
            // A control reports Visible as true only when its parents are shown, so the form must
            // be on screen for the panel visibility checks to mean anything.
            form.Show();
            obj.ShowTabElement(m_page);
            ComboBox combo = (ComboBox)m_page.Controls.Find("cbxInstances", true)[0];
            // Three items means the leading entry plus the two service elements; the response
            // field must also be set, since the list is filled asynchronously.
            Host.Pump(() => obj.m_instancesItemsFromResponse != null && combo.Items.Count == 3);
            return combo;
        }

        private Button ButtonOf(string name)
        {
            return (Button)m_page.Controls.Find(name, true)[0];
        }

        [Fact]
        public void ElementTabListsElementsAndPickingOneSetsIt()
        {
            OBJServiceCloudElement obj = Host.Place(m_kernel, "Pick.dll");
            ComboBox combo = ShowElementTab(obj);
            Assert.Equal("Contact form", combo.GetItemText(combo.Items[1]));
            // The leading entry is selected while the object has no element.
            Assert.Equal(0, combo.SelectedIndex);
            Assert.False(m_page.Controls.Find("PanelName", true)[0].Visible);
            bool regenerated = false;
            m_kernel.SizeChanged += name => regenerated = true;
            // Picking index 2 selects the second service element, which has id 2, and records one
            // undo step.
            combo.SelectedIndex = 2;
            Assert.Equal(1, m_kernel.UndoSteps);
            Assert.Equal(2, obj.CurrentCloudElement.id);
            Host.Pump(() => regenerated && obj.m_snappyShot != null);
            // Going back to the leading entry clears the element and records a second undo step.
            combo.SelectedIndex = 0;
            Assert.Null(obj.CurrentCloudElement);
            Assert.Equal(2, m_kernel.UndoSteps);
            var listed = obj.m_instancesItemsFromResponse;
            ButtonOf("btnLoadInstances").PerformClick();
            // The reload button replaces the stored response, so the test waits for a different
            // reference.
            Host.Pump(() => obj.m_instancesItemsFromResponse != listed);
        }

        [Fact]
        public void TabIsCachedAndResetForTheNextObjectWithItsElement()
        {
            OBJServiceCloudElement first = Host.Place(m_kernel, "Reset.dll");
            ShowElementTab(first);
            // Kept to prove below that the tab control is reused, not rebuilt.
            Control tab = m_page.Controls[0];
            OBJServiceCloudElement second = Host.Place(m_kernel, "Reset.dll", "CloudElement2");
            second.CurrentCloudElement = second.WebService.GetCloudElementElements()[1];
            m_page.Controls.Clear();
            ComboBox combo = ShowElementTab(second);
            Assert.Same(tab, m_page.Controls[0]);
            // The second object's element is service element [1], so the reset tab selects combo
            // index 2. Filling the tab this way records no undo step and leaves the first object's
            // element unset.
            Assert.Equal(2, combo.SelectedIndex);
            Assert.Equal(0, m_kernel.UndoSteps);
            Assert.Null(first.CurrentCloudElement);
        }

        [Fact]
        public void JQueryMobileVersionShowsTheNamePanel()
        {
            // The kernel flag is set before the object is placed and its tab shown.
            m_kernel.JQueryMobile = true;
            ShowElementTab(Host.Place(m_kernel, "JqueryMobile.dll"));
            Assert.True(m_page.Controls.Find("PanelName", true)[0].Visible);
        }

        [Fact]
        public void ManageOpensTheEditAddressAndReloadsTheListWhenClosed()
        {
            OBJServiceCloudElement obj = Host.Place(m_kernel, "Manage.dll");
            obj.CurrentCloudElement = obj.WebService.GetCloudElementElements()[0];
            ShowElementTab(obj);
            var listed = obj.m_instancesItemsFromResponse;
            string shown = null;
            // A forms timer ticks on the UI thread every 200 ms until the browser form exists. It
            // then reads the address the browser shows and closes the form. The assertion right
            // after the click expects that text already, so the click returns only once the
            // browser is closed.
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                FormWebServicesBrowser browser = Application.OpenForms.OfType<FormWebServicesBrowser>().FirstOrDefault();
                if (browser != null)
                {
                    timer.Stop();
                    shown = browser.Controls[0].Text;
                    browser.Close();
                }
            };
            timer.Start();
            ButtonOf("btnManage").PerformClick();
            // With element id 1 chosen, the edit address ends in #1.
            Assert.Equal("http://127.0.0.1:8765/edit.html?token=local-token&locale=en-us#1", shown);
            // Closing the browser reloads the list, giving a new response reference.
            Host.Pump(() => obj.m_instancesItemsFromResponse != listed);
        }

        [Fact]
        public void EditAddressWithoutElementIsTheServiceDefault()
        {
            OBJServiceCloudElement obj = Host.Place(m_kernel);
            // The edit address is empty until the service answers, so the test waits for it.
            Host.Pump(() => obj.getInstancesEditURL() != "");
            Assert.Equal("http://127.0.0.1:8765/edit.html?token=local-token&locale=en-us", obj.getInstancesEditURL());
        }

        [Fact]
        public void HostTabsGetTheObjectOrAreHidden()
        {
            OBJServiceCloudElement obj = Host.Place(m_kernel);
            UCTabOptions options = new UCTabOptions { Visible = false };
            UCTabPosition position = new UCTabPosition { Visible = false };
            UserControl actions = new UserControl();
            obj.SetTabOptions(options);
            obj.SetTabPosition(position);
            obj.SetTabActions(actions);
            Assert.Equal("Options of CloudElement1 (Cloud element)", options.Controls[0].Text);
            Assert.EndsWith("fields True True True False False True True True True", position.Controls[0].Text);
            // Setting the option and position tabs makes them visible, while the actions tab is
            // hidden.
            Assert.True(options.Visible && position.Visible);
            Assert.False(actions.Visible);
        }
    }
}
