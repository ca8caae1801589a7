/*
 * Places OBJServiceCloudElement objects on a fresh kernel with Host.Place, then draws them into
 * bitmaps with Draw and DrawThumbnail and checks single pixels. The snapshot tests take the first
 * element that the web service lists and call Host.ReGenerate, which waits for the kernel's
 * SizeChanged event, so those tests need the cloud service at ServiceAddress to answer.
 */
using System.Drawing;
using EvdaZo.Model;
using LMHypKernelWrp10;
using Xunit;

namespace EvdaZo.Tests
{
    /// <summary>Placing the object, drawing it, its thumbnail and its snapshot.</summary>
    public class ObjectTests
    {
        /// <summary>
        /// xUnit builds a new instance for each fact, so each test gets its own kernel, and setting
        /// JQueryMobile in one test does not reach the others.
        /// </summary>
        private readonly CLMKernel m_kernel = new CLMKernel();

        /// <summary>
        /// A new Bitmap is 32bpp ARGB and fully transparent, so any pixel whose alpha is still 0
        /// was not painted by Draw.
        /// </summary>
        private static Bitmap Drawn(OBJServiceCloudElement obj, int w, int h)
        {
            Bitmap bmp = new Bitmap(w, h);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                obj.Draw(g, 0, 0, w, h);
            }
            return bmp;
        }

        /// <summary>
        /// Draws the thumbnail on a transparent bitmap, so alpha 0 marks the area that
        /// DrawThumbnail left unpainted.
        /// </summary>
        private static Bitmap Thumbnail(OBJServiceCloudElement obj, int w, int h)
        {
            Bitmap bmp = new Bitmap(w, h);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                obj.DrawThumbnail(g, w, h);
            }
            return bmp;
        }

        [Fact]
        public void PlaceGivesDefaultsFlagsAndResources()
        {
            OBJServiceCloudElement obj = Host.Place(m_kernel);
            Assert.Equal(new[] { 250, 200 }, new[] { obj.m_objectwrp.w, obj.m_objectwrp.h });
            Assert.Equal("Cloud element", obj.GetPresetName());
            Assert.Equal("CloudElement1", obj.ObjectName);
            // Before any snapshot exists, the thumbnail bitmap's corner is expected to be
            // transparent.
            Assert.Equal(0, obj.m_bmpThumbnail.GetPixel(0, 0).A);
            Assert.Equal(0, obj.m_objectwrp.floating);
            Assert.Equal(0, obj.WantLink());
            Assert.Equal(new[] { false, true, false }, new[] { obj.WantDefaultMouseEvents(), obj.WantDefaultVisualActions(), obj.WantDefaultControlBarActions() });
            // prop starts as true so the test can see GetAnchorFlags clear it, rather than a flag
            // that was simply left unset.
            bool move = false, prop = true, left = false, top = false, right = false, bottom = false;
            obj.GetAnchorFlags(ref move, ref prop, ref left, ref top, ref right, ref bottom);
            Assert.Equal(new[] { true, false, true, true, true, true }, new[] { move, prop, left, top, right, bottom });
            // After Destroy, ObjectName is expected to return "".
            obj.Destroy();
            Assert.Equal("", obj.ObjectName);
        }

        [Fact]
        public void JQueryMobileVersionFloatsFullWidthWithMargins()
        {
            m_kernel.JQueryMobile = true;
            CLMObject wrp = Host.Place(m_kernel).m_objectwrp;
            // The expected order is floating, full width, top, bottom and left margins: 3 px above
            // and below, nothing on the left.
            Assert.Equal(new[] { 1, 1, 3, 3, 0 }, new[] { wrp.floating, wrp.IsFullWidth, wrp.margin_top, wrp.margin_bottom, wrp.margin_left });
        }

        [Fact]
        public void DrawShowsPlaceholderCentredWithoutElement()
        {
            Bitmap bmp = Drawn(Host.Place(m_kernel), 250, 200);
            // The probes bracket a white shape centred near (125, 100). Grey shows at x 108 and
            // 142, and white at (111, 86) and (140, 115).
            Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.FromArgb(200, 200, 200).ToArgb(), bmp.GetPixel(108, 100).ToArgb());
            Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(111, 86).ToArgb());
            Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(140, 115).ToArgb());
            Assert.Equal(Color.FromArgb(200, 200, 200).ToArgb(), bmp.GetPixel(142, 100).ToArgb());
        }

        [Fact]
        public void DrawPixelatesAnUnreadySnapshotInBlocksReachingTheEdge()
        {
            OBJServiceCloudElement obj = Host.Place(m_kernel);
            // The snapshot is set directly and ReGenerate is not called, so the object has an
            // element and a bitmap but treats the snapshot as not ready and draws it pixelated.
            obj.CurrentCloudElement = new CloudElement { id = 1 };
            obj.m_snappyShot = new Bitmap(45, 25);
            using (Graphics g = Graphics.FromImage(obj.m_snappyShot))
            {
                g.Clear(Color.Blue);
                // A red right column and bottom row catch any block that samples the far edge, or
                // any strip at the edge that is left unpainted.
                g.FillRectangle(Brushes.Red, 44, 0, 1, 25);
                g.FillRectangle(Brushes.Red, 0, 24, 45, 1);
            }
            Bitmap bmp = Drawn(obj, 45, 25);
            // Pixels 40 and 44 are expected to fall in one block, so the last block in each
            // direction stretches to the edge instead of stopping short.
            Assert.Equal(bmp.GetPixel(40, 0), bmp.GetPixel(44, 0));
            Assert.Equal(bmp.GetPixel(0, 20), bmp.GetPixel(0, 24));
            Assert.NotEqual(Color.Red.ToArgb(), bmp.GetPixel(44, 0).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(0, 0).ToArgb());
        }

        [Fact]
        public void SnapshotIsDownloadedDrawnAndFittedIntoTheThumbnail()
        {
            OBJServiceCloudElement obj = Host.Place(m_kernel);
            obj.CurrentCloudElement = obj.WebService.GetCloudElementElements()[0];
            bool flagsOffWhileLoading = false;
            m_kernel.PropertyChanged += name =>
            {
                bool move = false, prop = false, left = true, top = true, right = true, bottom = true;
                obj.GetAnchorFlags(ref move, ref prop, ref left, ref top, ref right, ref bottom);
                // The flags start as true, so this passes only if a PropertyChanged event for
                // CloudElement1 arrives while the object reports all four edge anchors off. The
                // last event received decides the value.
                flagsOffWhileLoading = name == "CloudElement1" && !(left || top || right || bottom);
            };
            Host.ReGenerate(m_kernel, obj);
            Assert.True(flagsOffWhileLoading);
            Bitmap shot = obj.m_snappyShot;
            Assert.Equal(new Size(500, 400), shot.Size);
            // Drawn at its own 500x400 size, the ready snapshot is expected to come out pixel for
            // pixel, with no pixelation.
            Assert.Equal(shot.GetPixel(250, 10).ToArgb(), Drawn(obj, 500, 400).GetPixel(250, 10).ToArgb());
            // Fitting 500x400 into 100x100 keeps the 5:4 ratio. The scale is 0.2, giving 100x80
            // centred at y = 10, so rows 12 and 88 are painted and rows 8 and 92 stay transparent.
            Bitmap thumb = Thumbnail(obj, 100, 100);
            Assert.Equal(0, thumb.GetPixel(50, 8).A);
            Assert.Equal(255, thumb.GetPixel(50, 12).A);
            Assert.Equal(255, thumb.GetPixel(50, 88).A);
            Assert.Equal(0, thumb.GetPixel(50, 92).A);
        }

        [Fact]
        public void FailedDownloadOrNoElementGivesThePlaceholder()
        {
            OBJServiceCloudElement obj = Host.Place(m_kernel);
            obj.CurrentCloudElement = obj.WebService.GetCloudElementElements()[0];
            Host.ReGenerate(m_kernel, obj);
            // Changing the image route makes the download fail. The earlier snapshot is then
            // expected to be dropped, and the grey placeholder is drawn.
            obj.CurrentCloudElement.route.image += ".missing";
            Host.ReGenerate(m_kernel, obj);
            Assert.Null(obj.m_snappyShot);
            Assert.Equal(Color.FromArgb(200, 200, 200).ToArgb(), Drawn(obj, 250, 200).GetPixel(5, 5).ToArgb());
            // A failure while the old snapshot is being drawn pixelated waits for the paint.
            obj.m_snappyShot = new Bitmap(1000, 1000);
            Host.ReGenerate(m_kernel, obj, () => Drawn(obj, 250, 200));
            Assert.Null(obj.m_snappyShot);
            obj.CurrentCloudElement = null;
            // Even with no element, ReGenerate must still raise SizeChanged, or Pump waits 10 s
            // and fails.
            Host.ReGenerate(m_kernel, obj);
            Assert.Null(obj.m_snappyShot);
            Bitmap thumb = Thumbnail(obj, 32, 32);
            // The placeholder thumbnail is expected to be white at the centre and transparent at
            // the corner.
            Assert.Equal(Color.White.ToArgb(), thumb.GetPixel(16, 16).ToArgb());
            Assert.Equal(0, thumb.GetPixel(2, 2).A);
        }
    }
}
