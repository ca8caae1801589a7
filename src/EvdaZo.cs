/*
 * Embeds a remote cloud element as a page object. The chosen element is stored as JSON in the
 * project file, a preview snapshot is fetched over HTTP on a background worker, and the object is
 * painted in the editor: sharp when a snapshot is ready, pixelated while a newer one is loading,
 * or as a grey placeholder with an icon when there is none. Init must run first, because it wires
 * the kernel, property class, web service and worker and loads the resource bitmaps. Load
 * deserializes the element and calls ReGenerate, which starts the worker. The worker swaps the
 * snapshot under m_snappyShotLock, which Draw and DrawThumbnail also hold, and then asks the
 * kernel to refresh. Export writes a div holding an iframe on the element's preview route, plus a
 * CSS rule that makes the iframe fill that div.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Resources;
using System.Windows.Forms;
using KernelManageObject;
using KernFileIO;
using LMHypKernelWrp10;
using LMWebCreatorKernelRes10;
using VBHelpers=LMWebCreatorKernelRes10.VBHelpers;
using Newtonsoft.Json;
using EvdaZo.WebService;
using EvdaZo.Model;
using LitJson;

namespace EvdaZo
{
    public class OBJServiceCloudElement : CLMManageObject
    {
        private CLMKernel m_kernel;
        public ServiceCloudElementPropertyClass m_netcomclass;
        public Bitmap m_bmpDraw;
        public Bitmap m_bmpThumbnail;
        public VBHelpers m_vbh = new VBHelpers();
        private System.Resources.ResourceManager m_ResMan;
        public CloudElement CurrentCloudElement { get; set; }
        public CloudElementWebService WebService { 
            get; 
            private set; 
        }
        public List<CloudElement> m_instancesItemsFromResponse;
        /// <summary>
        /// Latest downloaded snapshot. It is replaced or disposed only under m_snappyShotLock, and
        /// it is null before the first download or after a failed one.
        /// </summary>
        public Bitmap m_snappyShot = null;
        /// <summary>
        /// Cleared when a download starts, so Draw pixelates the previous snapshot instead of
        /// showing it sharp. Set again once the new bitmap is in place.
        /// </summary>
        private bool m_snappyShotIsReady = false;
        /// <summary>
        /// Read by GetAnchorFlags to turn off the resize handles while a download runs. It is set
        /// in DoWork and cleared on failure or in RunWorkerCompleted.
        /// </summary>
        private bool m_isLoadingSnappyShot = false;
        // Held while the snapshot is drawn on the UI thread and while the worker swaps or releases it.
        private readonly object m_snappyShotLock = new object();
        private System.ComponentModel.BackgroundWorker bgWorkerGetSnappyShot;

        public void InitializeContent()
        {

        }

        /// <summary>
        /// The references are cleared after base teardown. ReGenerate checks both for null, so no
        /// download starts on a destroyed object.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            m_kernel = null;
            m_privateobjectwrp = null;
        }
        /// <summary>
        /// Order matters here. m_privateobjectwrp must be set before m_objectwrp is used, because
        /// m_objectwrp only casts it. The kernel must exist before the web service is built. The
        /// worker handlers must be attached before anything can call ReGenerate.
        /// </summary>
        public override void Init(object objet)
        {
            m_ResMan = new System.Resources.ResourceManager("EvdaZo.strings", GetType().Assembly);

            m_privateobjectwrp = objet;
            m_objectwrp.GetKernel(out object kernel);
            m_kernel = (CLMKernel)kernel;

            m_netcomclass = new ServiceCloudElementPropertyClass(m_objectwrp, this);

            this.WebService = new CloudElementWebService(ref m_kernel);

            bgWorkerGetSnappyShot = new System.ComponentModel.BackgroundWorker();
            bgWorkerGetSnappyShot.DoWork += new System.ComponentModel.DoWorkEventHandler(bgWorkerGetSnappyShot_DoWork);
            bgWorkerGetSnappyShot.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bgWorkerGetSnappyShot_RunWorkerCompleted);

            m_bmpDraw = m_ResMan.GetObject("ImageDraw") as Bitmap;
            m_bmpThumbnail = m_ResMan.GetObject("ImageThumbnail") as Bitmap;
            // Magenta pixels of the thumbnail icon become transparent.
            m_bmpThumbnail.MakeTransparent(Color.Magenta);

            SupportsApparition = true;

            // In the jQuery Mobile layout the object floats at full width, with 3-pixel top and
            // bottom margins and no side margins.
            if (m_kernel.isjQueryMobileVersion())
            {
                m_objectwrp.floating = 1;
                m_objectwrp.IsFullWidth = 1;
                m_objectwrp.margin_top = 3;
                m_objectwrp.margin_bottom = 3;
                m_objectwrp.margin_left = 0;
                m_objectwrp.margin_right = 0;
            }

            InitializeContent();
        }

        /// <summary>
        /// Returns an empty string before Init or after Destroy. The name also becomes the HTML id
        /// and the CSS selector on export.
        /// </summary>
        public override string ObjectName
        {
            get
            {
                if (m_objectwrp == null)
                {
                    return "";
                }
                else
                {
                    return m_objectwrp.objectname;
                }
            }
        }

        public CLMObject m_objectwrp
        {
            get
            {
                return m_privateobjectwrp as CLMObject;
            }
        }


        /// <summary>
        /// Reads a single string holding the element's JSON. Any exception, including malformed
        /// JSON, makes Load return false. JSON of "null" gives a null element; the worker then
        /// fails to build a URL, so the placeholder is drawn.
        /// </summary>
        public override bool Load(KernFileIO.KernFileIO fio)
        {
            try
            {
                string strConfig = "";
                fio.LoadStringW(ref strConfig);

                // De-serializing
                this.CurrentCloudElement = JsonConvert.DeserializeObject<CloudElement>(strConfig);
                this.ReGenerate();

            }catch{
                return false;
            }

            return true;
        }

        public override string SetPageMarkerTag()
        {
            return "ServiceCloudElement {";
        }

        /// <summary>
        /// When the page language differs from the one stored in the element's route, the route is
        /// copied from the web service's element with the same id, so the saved URLs follow the
        /// current language. If no id matches, the route stays as it was; if several match, the
        /// last one wins. A null element is written as "null", which Load reads back as null.
        /// </summary>
        public override bool Save(KernFileIO.KernFileIO fio)
        {
            if(CurrentCloudElement != null && this.WebService.GetPageLanguage() != CurrentCloudElement.route.pageLang)
            {
                foreach(CloudElement currentSrv in this.WebService.GetCloudElementElements())
                {
                    if(currentSrv.id == CurrentCloudElement.id)
                    {
                        CurrentCloudElement.route = currentSrv.route;
                    }
                }
            }

            string strConfig = JsonConvert.SerializeObject(CurrentCloudElement);
            fio.WriteString(strConfig);
            return true;
        }

        /// <summary>
        /// Returns a new bitmap, which the caller must dispose, in which each 20x10 block is filled
        /// with the average colour of its pixels, alpha included. Blocks are processed column by
        /// column.
        /// </summary>
        private Bitmap PixelateImage(Bitmap originalBitmap) {
            Bitmap rBitmap = new Bitmap(originalBitmap);
            Graphics graph = Graphics.FromImage(rBitmap);

            // The loops use <=, so they also start a block at x = Width or y = Height. Those
            // blocks get a size of 0 and are skipped by the continue checks.
            for ( int i = 0; i <= originalBitmap.Width; i += 20) {
                for ( int j = 0; j <= originalBitmap.Height; j += 10){

                    int nWidth = 20, nHeight = 10;
                    if ( i < 0){
                        i = 0;
                    }
                    // Blocks that reach the right edge are cut at it. For example, with a width
                    // of 45, the block at i=40 gets nWidth = 45-40 = 5, so it covers columns 40
                    // to 44.
                    if ( i + nWidth >= originalBitmap.Width){
                        nWidth = originalBitmap.Width - i;
                    }
                    if ( nWidth <= 0 ){
                        continue;
                    }

                    if ( j < 0){
                        j = 0;
                    }
                    // The bottom edge is cut the same way, so the last row is pixelated too.
                    if ( j + nHeight >= originalBitmap.Height){
                        nHeight = originalBitmap.Height - j;
                    }
                    if ( nHeight <= 0){
                        continue;
                    }

                    Color col = new Color();
                    // The sums fit easily in int: a full block adds at most 200 × 255 per channel.
                    int b = 0, r = 0, g = 0, alpha = 0;
                    try
                    {
                        for (int k = 0; k <= nHeight - 1; k++){
                            for (int l = 0; l <= nWidth - 1; l++){
                                col = originalBitmap.GetPixel(i + l, j + k);
                                alpha += col.A;
                                r += col.R;
                                g += col.G;
                                b += col.B;
                            }
                        }
                    }
                    catch (ArgumentOutOfRangeException) { }
                    // Integer division truncates the average. For example, two pixels with red 100
                    // and 101 give 201 / 2 = 100.
                    alpha = alpha / (nWidth * nHeight);
                    r = r / (nWidth * nHeight);
                    g = g / (nWidth * nHeight);
                    b = b / (nWidth * nHeight);

                    if ( alpha > 255) { alpha = 255; }
                    if ( r > 255) { r = 255;}
                    if ( g > 255) { g = 255;}
                    if ( b > 255) { b = 255;}

                    SolidBrush aBrush = new SolidBrush(Color.FromArgb(alpha, r, g, b));
                    graph.FillRectangle(aBrush, i, j, nWidth, nHeight);
                    aBrush.Dispose();
                }
            }

            graph.Dispose();
            return rBitmap;
        }

        /// <summary>
        /// The lock stops the worker from disposing the snapshot in the middle of a paint. A ready
        /// snapshot is stretched to the rectangle. While a newer one downloads, the old one is
        /// drawn pixelated. Without an element or snapshot, a light grey box with a 1-pixel black
        /// border is drawn; the border uses wi-1 and hi-1 so it stays inside the box. The icon is
        /// centred on top.
        /// </summary>
        public override void Draw(System.Drawing.Graphics graf, int xi, int yi, int wi, int hi)
        {
            lock (m_snappyShotLock)
            {
                if (CurrentCloudElement != null && m_snappyShot != null)
                {
                    if (m_snappyShotIsReady)
                    {
                        graf.DrawImage(m_snappyShot, xi, yi, wi, hi);
                    }
                    else
                    {
                        Bitmap pixelated = PixelateImage(m_snappyShot);
                        graf.DrawImage(pixelated, xi, yi, wi, hi);
                        pixelated.Dispose();
                    }
                }
                else
                {
                    int xoffset, yoffset;
                    SolidBrush aBrush = new SolidBrush(Color.FromArgb(255, 200, 200, 200));
                    graf.FillRectangle(aBrush, xi, yi, wi, hi);
                    aBrush.Dispose();
                    graf.DrawRectangle(Pens.Black, xi, yi, wi - 1, hi - 1);
                    // Centring uses the object's own size, not wi and hi. For example, with w =
                    // 250 and an icon 49 wide, (250 - 49) / 2.0 + 0.5 = 101.0, so the offset is
                    // 101.
                    xoffset = Convert.ToInt32((m_objectwrp.w - m_bmpDraw.Width) / 2.0 + 0.5);
                    yoffset = Convert.ToInt32((m_objectwrp.h - m_bmpDraw.Height) / 2.0 + 0.5);
                    graf.DrawImage(m_bmpDraw, xi + xoffset, yi + yoffset);
                }
            }
        }

        /// <summary>
        /// The snapshot is drawn into the rectangle that VBHelpers.GetBestFitRect returns for the
        /// object's size and the thumbnail size. Otherwise the icon is stretched over the whole
        /// thumbnail. If neither bitmap exists, nothing is drawn.
        /// </summary>
        public override void DrawThumbnail(System.Drawing.Graphics graf, int wi, int hi)
        {
            lock (m_snappyShotLock)
            {
                if (m_snappyShot != null)
                {
                    int xi, yi, wri, hri;
                    xi = 0; yi = 0; wri = 0; hri = 0;
                    VBHelpers.GetBestFitRect(m_objectwrp.w, m_objectwrp.h, wi, hi, ref xi, ref yi, ref wri, ref hri);
                    graf.DrawImage(m_snappyShot, xi, yi, wri, hri);
                }
                else if (m_bmpThumbnail != null)
                {
                    graf.DrawImage(m_bmpThumbnail, 0, 0, wi, hi);
                }
            }
        }


        /// <summary>
        /// Appends a rule that makes the iframe fill its div on a transparent background. The
        /// selector uses ObjectName, so it must match the id written by BuildHTMLString.
        /// </summary>
        public string BuildCSSString(string strCSSObj)
        {
            strCSSObj = strCSSObj + "#" + this.ObjectName + " .webservice-instance-container" + "{height: 100%; width: 100%; background: transparent;}";
            return strCSSObj;
        }

        public override bool ExportCSSObject(KernFileIO.KernFileIO fio, string strCSSObj, string strCSSFrame, string userid, int zindex, bool visible, int x, int y, int w, int h)
        {
            strCSSObj = BuildCSSString(strCSSObj);

            fio.WriteString(strCSSObj);
            return true;
        }

        /// <summary>
        /// With an element, the div holds an iframe on its preview route, whose class matches the
        /// CSS rule. Without one, it holds an img whose path comes from GetBidonImagePathForHTML.
        /// </summary>
        public string BuildHTMLString(){
            string retValue = "<div id='" + this.ObjectName + "'>";
            if (this.CurrentCloudElement != null)
            {
                retValue += "<iframe src='" + this.CurrentCloudElement.route.preview + "' class='webservice-instance-container' frameborder='0' allowTransparency='true'></iframe>";
            }
            else
            {
                string strImgPath = this.GetBidonImagePathForHTML();
                retValue += "<img src='" + strImgPath + "'/>";
            }

            retValue += "</div>";

            return retValue;
        }

        public override bool ExportHTMLLayoutObjectPre(KernFileIO.KernFileIO fio, string strFrameStart, string strFrameEnd, string alt, string userid, ref int tab)
        {
            fio.WriteString(this.BuildHTMLString());

            return true;
        }

        /// <summary>
        /// Writes nothing and reports success; the markup comes from ExportHTMLLayoutObjectPre.
        /// </summary>
        public override bool ExportToDHTML(KernFileIO.KernFileIO fio, string userid, string strBaseParam)
        {
            return true;
        }

        public override string GetPresetName()
        {
            return m_ResMan.GetString("RES_ABRVNAME");
        }

        public override object GetPropertyClass()
        {
            return m_netcomclass;
        }

        /// <summary>
        /// One tab control per dllname is kept in m_tabelems. It is built and initialised on first
        /// use, and later calls Reset it to this object instead of creating a new one.
        /// </summary>
        public override void ShowTabElement(System.Windows.Forms.TabPage tab)
        {
            TabServiceCloudElement tabelem = null;
            if (!m_tabelems.ContainsKey(m_objectwrp.dllname))
            {
                tabelem = new TabServiceCloudElement(this, m_objectwrp);
                tabelem.BackColor = Color.FromKnownColor(KnownColor.Control);
                tabelem.ForeColor = Color.FromKnownColor(KnownColor.WindowText);
                tabelem.Dock = DockStyle.Fill;
                tabelem.Init();
                m_tabelems.Add(m_objectwrp.dllname, tabelem);
            }
            else
            {
                tabelem = m_tabelems[m_objectwrp.dllname] as TabServiceCloudElement;
                tabelem.Reset(this, m_objectwrp);
            }

            tab.Controls.Add(tabelem);
        }

        /// <summary>
        /// tab is typed as object, so the members are bound at run time. A tab without them throws
        /// RuntimeBinderException.
        /// </summary>
        public override void SetTabOptions(object tab)
        {
            ((dynamic)tab).Init(m_objectwrp, m_ResMan.GetString("RES_ABRVNAME"));
            ((dynamic)tab).Visible = true;
        }

        /// <summary>
        /// The JSON round trip gives this object its own CloudElement, so editing the copy leaves
        /// the source unchanged. obj must be an OBJServiceCloudElement, or the null from the cast
        /// throws. The snapshot is not copied and no download is started here.
        /// </summary>
        public override void CopyFrom(KernelManageObject.CLMManageObject obj)
        {
            OBJServiceCloudElement copyfrom = obj as OBJServiceCloudElement;

            string strConfig = JsonConvert.SerializeObject(copyfrom.CurrentCloudElement);

            this.CurrentCloudElement = JsonConvert.DeserializeObject<CloudElement>(strConfig);
        }

        /// <summary>
        /// Both branches give the same default size of 250 by 200.
        /// </summary>
        public override void GetDefaultWH(ref int w, ref int h)
        {
            if (m_kernel.isjQueryMobileVersion())
            {
                w = 250;
                h = 200;
            }
            else
            {
                w = 250;
                h = 200;
            }
        }

        public override int WantLink()
        {
            return 0;
        }

        public override bool WantDefaultMouseEvents()
        {
            return false;
        }

        public override bool WantDefaultVisualActions()
        {
            return true;
        }

        public override bool WantDefaultControlBarActions()
        {
            return false;
        }

        /// <summary>
        /// The actions tab is hidden for this object.
        /// </summary>
        public override void SetTabActions(object tab)
        {
            ((dynamic)tab).Visible = false;
        }

        public override void SetTabPosition(object tab)
        {
            ((dynamic)tab).InitTP(m_objectwrp, true, true, true, false, false, true, true, true, true);
            ((dynamic)tab).Visible = true;
        }

        /// <summary>
        /// A download starts only after Init and before Destroy, and only when none is running. A
        /// call made while the worker is busy is dropped. The URL is built from the size at the
        /// moment a download starts, so a resize during a download does not fetch a new image.
        /// </summary>
        public override void ReGenerate()
        {
            if ((m_kernel != null) && (m_objectwrp != null))
            {
                if (!bgWorkerGetSnappyShot.IsBusy)
                {
                    bgWorkerGetSnappyShot.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Moving is always allowed. All four edge handles are off while a snapshot is loading.
        /// </summary>
        public override void GetAnchorFlags(ref bool bMove, ref bool bForceProportional, ref bool bLeft, ref bool bTop, ref bool bRight, ref bool bBottom)
        {
            bMove = true;
            bForceProportional = false;
            bLeft = !m_isLoadingSnappyShot;
            bTop = !m_isLoadingSnappyShot;
            bRight = !m_isLoadingSnappyShot;
            bBottom = !m_isLoadingSnappyShot;
        }
        /// <summary>
        /// Runs on the worker thread. Clearing m_snappyShotIsReady first makes paints during the
        /// download pixelate the old image. Any failure drops the snapshot so the placeholder is
        /// drawn: no element, a network error, or data that is not an image.
        /// </summary>
        private void bgWorkerGetSnappyShot_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                m_isLoadingSnappyShot = true;
                m_snappyShotIsReady = false;

                string snapshotUrl = this.getInstanceSnappyShotUrl();
                System.Net.WebClient wc = new System.Net.WebClient();
                byte[] imageData = wc.DownloadData(snapshotUrl);
                // The MemoryStream is left open: GDI+ needs the stream behind an Image.FromStream
                // bitmap to stay open while the bitmap is used.
                System.Drawing.Bitmap snappyShot = (System.Drawing.Bitmap)System.Drawing.Image.FromStream(new System.IO.MemoryStream(imageData));
                // The swap waits for a paint in progress, and the previous snapshot is released.
                lock (m_snappyShotLock)
                {
                    if (m_snappyShot != null)
                    {
                        m_snappyShot.Dispose();
                    }
                    m_snappyShot = snappyShot;
                    m_snappyShotIsReady = true;
                }
            }
            catch
            {
                m_isLoadingSnappyShot = false;
                lock (m_snappyShotLock)
                {
                    if (m_snappyShot != null)
                    {
                        m_snappyShot.Dispose();
                    }
                    m_snappyShot = null;
                    m_snappyShotIsReady = false;
                }
            }

            try
            {
                // Asks the kernel to refresh the object after either outcome. Exceptions from this
                // call are ignored.
                m_kernel.ReflectPropertyChange(m_objectwrp.objectname);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs once DoWork ends, on the thread that started the worker. It turns the resize
        /// handles back on and reports a size change so the object is laid out again.
        /// </summary>
        private void bgWorkerGetSnappyShot_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                m_isLoadingSnappyShot = false;
                m_kernel.ReflectSizeChange(m_objectwrp.objectname);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The access token, then the locale, are injected into the edit route, and the element id
        /// is added as a "#" fragment. Without an element, the web service's default edit route is
        /// returned.
        /// </summary>
        public string getInstancesEditURL()
        {
            if (this.CurrentCloudElement != null)
            {
                return this.WebService.InjectLocale(this.WebService.InjectAccessToken(CurrentCloudElement.route.edit)) + "#" + this.CurrentCloudElement.id;
            }
            else
            {
                return this.WebService.GetDefaultEditRoute();
            }
        }

        /// <summary>
        /// Throws when there is no element; DoWork catches this. For example, at 250 by 200 the URL
        /// is the image route followed by "?width=250px&amp;height=200px&amp;quality=0".
        /// </summary>
        private string getInstanceSnappyShotUrl()
        {
            if (this.CurrentCloudElement == null)
            {
                throw new Exception("CurrentCloudElement is null");
            }

            return String.Format("{0}?width={1}px&height={2}px&quality=0", this.CurrentCloudElement.route.image, m_objectwrp.w.ToString(), m_objectwrp.h.ToString());
        }

        /// <summary>
        /// Base properties are applied first. CloudElementId is read as a string and parsed to an
        /// int. A value that does not parse, or a null element, throws; the exception is ignored
        /// and the id stays unchanged. No new snapshot is requested here.
        /// </summary>
        protected override void ApplyPropertyBagToObject(ref JsonData jsonDataContent)
        {
            base.ApplyPropertyBagToObject(ref jsonDataContent);

            try
            {
                if ((jsonDataContent.ContainsKey("CloudElementId")) && (jsonDataContent["CloudElementId"] != null))
                {
                    this.CurrentCloudElement.id = Convert.ToInt32(jsonDataContent["CloudElementId"].ToString());
                }
            }
            catch (Exception)
            {
              
            }
        }
    }


    /// <summary>
    /// Property object that GetPropertyClass hands to the editor. The four read-only overrides
    /// return the base values but use Browsable(false) to hide those inherited properties from a
    /// property grid.
    /// </summary>
    public class ServiceCloudElementPropertyClass : ClassBasePropertiesObject
    {
        
        public ServiceCloudElementPropertyClass(LMHypKernelWrp10.CLMObject objet, KernelManageObject.CLMManageObject manobjet)
        {
            m_obj = null;
            object objectBase = objet;

            // SetObjectBase takes the object by ref, so it goes through an object-typed local.
            SetObjectBase(ref objectBase);
            // The back reference to the editor object is set after the base object, from the
            // manobjet argument.
            m_obj = (OBJServiceCloudElement)manobjet;
        }

        private OBJServiceCloudElement m_obj;

        [System.ComponentModel.Browsable(false)]
        public new LMWebCreatorKernelRes10.CLink Link
        {
            get
            {
                return base.Link;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public new string ToolTip
        {
            get
            {
                return base.ToolTip;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public new string RollOver
        {
            get
            {
                return base.RollOver;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public new string Event_Action
        {
            get
            {
                return base.Event_Action;
            }
        }
    }
}
