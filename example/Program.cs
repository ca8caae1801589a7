// The example host: does the editor's part for the plug-in, on the SDK stand-in in stubs/.
// Settings (command line NAME=value, else environment): PAGE_LANG, APP_LANG, JQUERY_MOBILE, CLOUD_SERVICE_URL.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EvdaZo;
using LMHypKernelWrp10;
using LMWebCreatorKernelRes10;

namespace ExampleHost
{
    /// <summary>
    /// The form keeps a list of OBJServiceCloudElement objects on one kernel and lays them out left
    /// to right on a page panel. It shows the selected object's tabs and property grid, and saves,
    /// opens and exports the objects through KernFileIO in list order.
    /// </summary>
    public class HostForm : Form
    {
        /// <summary>
        /// Every wrapper gets this dll name. The base class keys its shared element tab controls by
        /// dll name, so all objects placed here share one.
        /// </summary>
        private const string DllName = "EvdaZo.dll";
        private readonly CLMKernel m_kernel = new CLMKernel();
        /// <summary>
        /// List order sets where each object is drawn (see ObjectBounds), the order in which
        /// objects are saved, and each object's export z-index.
        /// </summary>
        private readonly List<OBJServiceCloudElement> m_objects = new List<OBJServiceCloudElement>();
        /// <summary>
        /// Set by SelectObject. The constructor selects an object before the form is shown, and the
        /// toolbar handlers rely on this field being set.
        /// </summary>
        private OBJServiceCloudElement m_selected;
        /// <summary>
        /// Double buffering stops the flicker that each Invalidate would otherwise cause when the
        /// page repaints.
        /// </summary>
        private readonly Panel m_page = new DoubleBufferedPanel { Dock = DockStyle.Fill, BackColor = Color.White };
        /// <summary>
        /// The FixedSingle border makes the client size a little smaller than 100x75, and that
        /// client size is what the thumbnail is drawn at.
        /// </summary>
        private readonly Panel m_thumbnail = new DoubleBufferedPanel { Size = new Size(100, 75), BorderStyle = BorderStyle.FixedSingle };
        /// <summary>
        /// The Element tab is emptied and refilled with each selection. The options, position and
        /// actions controls stay in place and are handed to each selected object.
        /// </summary>
        private readonly TabControl m_tabs = new TabControl { Dock = DockStyle.Right, Width = 320 };
        private readonly TabPage m_tabElement = new TabPage("Element");
        private readonly UCTabOptions m_tabOptions = new UCTabOptions { Dock = DockStyle.Fill };
        private readonly UCTabPosition m_tabPosition = new UCTabPosition { Dock = DockStyle.Fill };
        private readonly UserControl m_tabActions = new UserControl { Dock = DockStyle.Fill, BackColor = Color.LightYellow };
        private readonly PropertyGrid m_grid = new PropertyGrid { Dock = DockStyle.Fill };
        private readonly TextBox m_path = new TextBox { Text = "project.txt", Width = 110 };
        /// <summary>
        /// Parsed as JSON by ApplyPropertyBag and passed to the object's ApplyPropertyBagToObject
        /// when Apply bag is pressed.
        /// </summary>
        private readonly TextBox m_bag = new TextBox { Text = "{\"CloudElementId\": 2}", Width = 140 };
        /// <summary>
        /// Value must stay between 0 and 2000. SelectObject copies the object's width in, and
        /// NumericUpDown throws for a value outside that range.
        /// </summary>
        private readonly NumericUpDown m_w = new NumericUpDown { Maximum = 2000, Width = 55 };
        private readonly NumericUpDown m_h = new NumericUpDown { Maximum = 2000, Width = 55 };
        /// <summary>
        /// Tall enough for the two lines of status that RefreshPage writes, which are separated by
        /// \r\n.
        /// </summary>
        private readonly Label m_status = new Label { Dock = DockStyle.Bottom, Height = 36 };

        public HostForm(string[] args)
        {
            // A "NAME=value" argument wins, then the environment variable, then the default. For
            // example, "PAGE_LANG=fr" gives "fr". An empty "PAGE_LANG=" gives "" and still wins,
            // because only null falls through.
            Func<string, string, string> setting = (name, def) =>
                args.Where(a => a.StartsWith(name + "=")).Select(a => a.Substring(name.Length + 1)).FirstOrDefault()
                ?? Environment.GetEnvironmentVariable(name) ?? def;
            m_kernel.PageLanguage = setting("PAGE_LANG", "en");
            m_kernel.ApplicationLanguage = setting("APP_LANG", "en-us");
            // Only the exact text "1" turns jQuery Mobile on; "true" or "yes" leave it off.
            m_kernel.JQueryMobile = setting("JQUERY_MOBILE", "0") == "1";
            // The default is the current address, whose initializer already reads
            // CLOUD_SERVICE_URL, so only a command-line value changes it here.
            WebServicesManager.ServiceAddress = setting("CLOUD_SERVICE_URL", WebServicesManager.ServiceAddress);
            // The kernel may raise these events on a worker thread, so BeginInvoke posts
            // RefreshPage to the form's UI thread.
            m_kernel.PropertyChanged += name => BeginInvoke((Action)RefreshPage);
            m_kernel.SizeChanged += name => BeginInvoke((Action)RefreshPage);

            Text = "Example host (page " + m_kernel.PageLanguage + (m_kernel.JQueryMobile ? ", jQuery Mobile)" : ")");
            Size = new Size(1000, 640);
            FlowLayoutPanel bar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32 };
            bar.Controls.Add(m_path);
            AddButton(bar, "Open", OpenProject);
            AddButton(bar, "Save", () => SaveProject(m_path.Text));
            // The export folder sits next to the project file, with the extension removed:
            // "project.txt" gives "project_export".
            AddButton(bar, "Export", () => Export(Path.ChangeExtension(m_path.Text, null) + "_export"));
            AddButton(bar, "Duplicate", Duplicate);
            bar.Controls.Add(m_bag);
            AddButton(bar, "Apply bag", () => { m_selected.ApplyPropertyBag(m_bag.Text); RefreshPage(); });
            bar.Controls.Add(m_w);
            bar.Controls.Add(m_h);
            AddButton(bar, "Resize", ResizeObject);
            // The Element tab gets no content here, because ShowTabElement fills it on each
            // selection.
            AddTab(m_tabElement, null);
            AddTab(new TabPage("Options"), m_tabOptions);
            AddTab(new TabPage("Position"), m_tabPosition);
            AddTab(new TabPage("Actions"), m_tabActions);
            AddTab(new TabPage("Properties"), m_grid);
            // The thumbnail is a child of the page, below the row of objects, which start at y =
            // 10.
            m_thumbnail.Location = new Point(10, 400);
            m_page.Controls.Add(m_thumbnail);
            m_page.Paint += (s, e) => PaintPage(e.Graphics);
            // The first object whose bounds hold the click point is selected. A click on empty
            // space selects the current object again, which rebuilds its tabs.
            m_page.MouseClick += (s, e) => SelectObject(m_objects.FirstOrDefault(o => ObjectBounds(o).Contains(e.Location)) ?? m_selected);
            m_thumbnail.Paint += (s, e) => m_selected?.DrawThumbnail(e.Graphics, m_thumbnail.ClientSize.Width, m_thumbnail.ClientSize.Height);
            // Docking is laid out from the last added control to the first. The page is added
            // first, so its Fill takes only the space left by the status line, toolbar and tabs.
            Controls.Add(m_page);
            Controls.Add(m_tabs);
            Controls.Add(bar);
            Controls.Add(m_status);
            // Every object still in the list is destroyed when the form closes.
            FormClosed += (s, e) => m_objects.ForEach(o => o.Destroy());
            // An object named CloudElement1 is placed and selected here, so m_selected is set
            // before the first paint or click.
            SelectObject(AddObject(null));
        }

        private void AddButton(Control bar, string text, Action action)
        {
            Button button = new Button { Text = text, AutoSize = true };
            button.Click += (s, e) => action();
            bar.Controls.Add(button);
        }

        private void AddTab(TabPage page, Control content)
        {
            if (content != null)
            {
                page.Controls.Add(content);
            }
            m_tabs.TabPages.Add(page);
        }

        /// <summary>Places a new object on the page: its wrapper, Init, its default size.</summary>
        private OBJServiceCloudElement AddObject(string name)
        {
            // Without a name, the object is called after the list count: the first is
            // CloudElement1 and the third CloudElement3.
            CLMObject wrp = new CLMObject(m_kernel, name ?? "CloudElement" + (m_objects.Count + 1), DllName);
            OBJServiceCloudElement obj = new OBJServiceCloudElement();
            // Init hands the object its wrapper first. GetDefaultWH then writes the default size
            // straight into the wrapper's w and h fields through ref.
            obj.Init(wrp);
            obj.GetDefaultWH(ref wrp.w, ref wrp.h);
            m_objects.Add(obj);
            return obj;
        }

        /// <summary>
        /// Recomputes the position on each call. x is 10 plus each earlier object's width plus 10,
        /// so with widths of 250 the second object is at x = 270 and the third at x = 530.
        /// </summary>
        private Rectangle ObjectBounds(OBJServiceCloudElement obj)
        {
            int x = 10;
            foreach (OBJServiceCloudElement o in m_objects.TakeWhile(o => o != obj))
            {
                x += o.m_objectwrp.w + 10;
            }
            // The object's top margin moves it down: with margin_top 3 the object starts at y =
            // 13.
            return new Rectangle(x, 10 + obj.m_objectwrp.margin_top, obj.m_objectwrp.w, obj.m_objectwrp.h);
        }

        private void PaintPage(Graphics g)
        {
            foreach (OBJServiceCloudElement obj in m_objects)
            {
                Rectangle r = ObjectBounds(obj);
                obj.Draw(g, r.X, r.Y, r.Width, r.Height);
                g.DrawString(obj.ObjectName, Font, Brushes.Gray, r.X, r.Bottom + 2);
                if (obj == m_selected)
                {
                    // The rectangle covers X-2 to X+Width+1. That leaves a one-pixel gap on each
                    // side of the object, which occupies X to X+Width-1.
                    g.DrawRectangle(Pens.Blue, r.X - 2, r.Y - 2, r.Width + 3, r.Height + 3);
                }
            }
        }

        private void RefreshPage()
        {
            m_page.Invalidate();
            m_thumbnail.Invalidate();
            // Both panels are repainted even with no selection; only the status text needs a
            // selected object.
            if (m_selected == null)
            {
                return;
            }
            m_status.Text = m_selected.GetPresetName() + " " + m_selected.ObjectName + ": element " + (m_selected.CurrentCloudElement?.id.ToString() ?? "none")
                + ", link " + m_selected.WantLink() + ", mouse events " + m_selected.WantDefaultMouseEvents()
                + ", visual actions " + m_selected.WantDefaultVisualActions() + ", control bar " + m_selected.WantDefaultControlBarActions()
                + "\r\nresize handles " + (ResizeHandlesOn() ? "on" : "off") + ", undo steps " + m_kernel.UndoSteps;
        }

        /// <summary>Shows the object's tabs, as the editor does when an object is selected.</summary>
        private void SelectObject(OBJServiceCloudElement obj)
        {
            m_selected = obj;
            // The shared Element tab is cleared first, so the previous object's controls do not
            // stay next to the new ones.
            m_tabElement.Controls.Clear();
            obj.ShowTabElement(m_tabElement);
            obj.SetTabOptions(m_tabOptions);
            obj.SetTabPosition(m_tabPosition);
            obj.SetTabActions(m_tabActions);
            m_grid.SelectedObject = obj.GetPropertyClass();
            // The size fields show the new selection's size, ready to edit and send with Resize.
            m_w.Value = obj.m_objectwrp.w;
            m_h.Value = obj.m_objectwrp.h;
            RefreshPage();
        }

        private void Duplicate()
        {
            OBJServiceCloudElement copy = AddObject(null);
            // The copy gets a fresh name from AddObject, takes the selected object's settings, and
            // is then regenerated from them.
            copy.CopyFrom(m_selected);
            copy.ReGenerate();
            SelectObject(copy);
        }

        private bool ResizeHandlesOn()
        {
            // The flags start as false, so any flag the object leaves untouched counts as off.
            bool move = false, proportional = false, left = false, top = false, right = false, bottom = false;
            m_selected.GetAnchorFlags(ref move, ref proportional, ref left, ref top, ref right, ref bottom);
            // Resize handles count as on only when both the right and bottom anchors are set.
            return right && bottom;
        }

        private void ResizeObject()
        {
            // The new size is ignored while the object reports its right and bottom anchors off.
            if (ResizeHandlesOn())
            {
                m_selected.m_objectwrp.w = (int)m_w.Value;
                m_selected.m_objectwrp.h = (int)m_h.Value;
                m_selected.ReGenerate();
                // Selecting the object again refreshes its tabs, the size fields and the page
                // after the regeneration.
                SelectObject(m_selected);
            }
        }

        /// <summary>A project: for each object a line "name w h", then what the object saved.</summary>
        private void SaveProject(string path)
        {
            using (StreamWriter writer = new StreamWriter(path))
            {
                KernFileIO.KernFileIO fio = new KernFileIO.KernFileIO(writer);
                foreach (OBJServiceCloudElement obj in m_objects)
                {
                    // This header line looks like "CloudElement1 250 200". The name must not
                    // contain a space, because OpenProject splits the header on spaces.
                    fio.WriteString(obj.ObjectName + " " + obj.m_objectwrp.w + " " + obj.m_objectwrp.h);
                    // The object's own lines follow its header, and Load must read back exactly
                    // those lines before the next header.
                    obj.Save(fio);
                }
            }
            m_status.Text = "Saved " + Path.GetFullPath(path);
        }

        private void OpenProject()
        {
            // The current objects are destroyed and removed before the file is read.
            m_objects.ForEach(o => o.Destroy());
            m_objects.Clear();
            using (StreamReader reader = new StreamReader(m_path.Text))
            {
                KernFileIO.KernFileIO fio = new KernFileIO.KernFileIO(reader);
                string header = null;
                // Each pass reads one header, and then the object's Load reads its own lines from
                // the same reader. A null line ends the loop.
                for (fio.LoadStringW(ref header); header != null; fio.LoadStringW(ref header))
                {
                    string[] fields = header.Split(' ');
                    OBJServiceCloudElement obj = AddObject(fields[0]);
                    // The saved size replaces the default size that AddObject gave the object.
                    obj.m_objectwrp.w = int.Parse(fields[1]);
                    obj.m_objectwrp.h = int.Parse(fields[2]);
                    if (!obj.Load(fio))
                    {
                        m_status.Text = "Could not load " + fields[0];
                    }
                }
            }
            // Needs at least one object in the file.
            SelectObject(m_objects[0]);
        }

        /// <summary>Writes index.html and style.css, and the editor's placeholder image.</summary>
        private void Export(string folder)
        {
            Directory.CreateDirectory(folder);
            using (Bitmap bidon = new Bitmap(64, 64))
            {
                Graphics.FromImage(bidon).Clear(Color.LightGray);
                // The placeholder image's name comes from the first object, so an export needs at
                // least one object.
                bidon.Save(Path.Combine(folder, m_objects[0].GetBidonImagePathForHTML()));
            }
            using (StreamWriter html = new StreamWriter(Path.Combine(folder, "index.html")))
            using (StreamWriter css = new StreamWriter(Path.Combine(folder, "style.css")))
            {
                KernFileIO.KernFileIO fioHtml = new KernFileIO.KernFileIO(html);
                KernFileIO.KernFileIO fioCss = new KernFileIO.KernFileIO(css);
                fioHtml.WriteString("<!DOCTYPE html><html><head><link rel='stylesheet' href='style.css'></head><body>");
                // tab is carried by ref from one object's export to the next. zindex gives 1 to
                // the first object and 2 to the second, so later objects stack on top.
                int tab = 0, zindex = 1;
                foreach (OBJServiceCloudElement obj in m_objects)
                {
                    Rectangle r = ObjectBounds(obj);
                    // For the first object at its default size this is
                    // "#CloudElement1{position:absolute; left:10px; top:10px; width:250px;
                    // height:200px;}".
                    string rule = "#" + obj.ObjectName + "{position:absolute; left:" + r.X + "px; top:" + r.Y + "px; width:" + r.Width + "px; height:" + r.Height + "px;}";
                    obj.ExportCSSObject(fioCss, rule, "", "", zindex++, true, r.X, r.Y, r.Width, r.Height);
                    fioHtml.WriteString("<!-- " + obj.SetPageMarkerTag() + " -->");
                    // Each object writes its layout markup before its DHTML.
                    obj.ExportHTMLLayoutObjectPre(fioHtml, "", "", "", "", ref tab);
                    obj.ExportToDHTML(fioHtml, "", "");
                }
                fioHtml.WriteString("</body></html>");
            }
            m_status.Text = "Exported to " + Path.GetFullPath(folder);
        }

        /// <summary>
        /// Windows Forms needs the UI thread to run in a single-threaded COM apartment.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new HostForm(args));
        }
    }

    /// <summary>
    /// DoubleBuffered is protected on Control, so a subclass is needed to switch it on.
    /// </summary>
    internal class DoubleBufferedPanel : Panel
    {
        public DoubleBufferedPanel()
        {
            DoubleBuffered = true;
        }
    }
}
