/*
 * Round-trip tests for a cloud element object. Each test places an object on a fresh kernel and
 * drives it through four things: its save and load stream, its CSS and HTML export, its copy, and
 * its property surfaces. The Saved and Load helpers wrap a string writer or reader in the kernel's
 * file stream. This lets saved text be checked directly and fed back in. Tests that wait on
 * regeneration pump through Host until the kernel's SizeChanged event and the snapshot have both
 * arrived.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using EvdaZo.Model;
using LMHypKernelWrp10;
using Newtonsoft.Json;
using Xunit;

namespace EvdaZo.Tests
{
    /// <summary>Saving, opening, exporting, duplicating and the object's properties.</summary>
    public class ProjectTests
    {
        /// <summary>
        /// A new kernel per test instance, so page language, events and placed names do not leak
        /// between tests.
        /// </summary>
        private readonly CLMKernel m_kernel = new CLMKernel();

        private static string Saved(OBJServiceCloudElement obj)
        {
            StringWriter writer = new StringWriter();
            // The save itself must report success before its text is worth comparing.
            Assert.True(obj.Save(new KernFileIO.KernFileIO(writer)));
            return writer.ToString();
        }

        private static bool Load(OBJServiceCloudElement obj, string data)
        {
            return obj.Load(new KernFileIO.KernFileIO(new StringReader(data)));
        }

        [Fact]
        public void SaveThenOpenGivesTheSameElementAndItsSnapshot()
        {
            OBJServiceCloudElement obj = Host.Place(m_kernel);
            obj.CurrentCloudElement = obj.WebService.GetCloudElementElements()[1];
            string saved = Saved(obj);
            OBJServiceCloudElement opened = Host.Place(m_kernel, name: "CloudElement2");
            bool regenerated = false;
            // Only a regeneration raised for the opened object's own name counts, so an event for
            // the first object cannot satisfy the wait below.
            m_kernel.SizeChanged += name => regenerated = name == "CloudElement2";
            Assert.True(Load(opened, saved));
            // Comparing JSON forms checks every serialized field of the element, not just
            // reference or id.
            Assert.Equal(JsonConvert.SerializeObject(obj.CurrentCloudElement), JsonConvert.SerializeObject(opened.CurrentCloudElement));
            // Loading does not finish regeneration at once; the test waits until both the size
            // event and a non-null snapshot have appeared.
            Host.Pump(() => regenerated && opened.m_snappyShot != null);
        }

        [Fact]
        public void SaveTakesTheRouteOfThePageLanguageOnlyForAListedId()
        {
            OBJServiceCloudElement obj = Host.Place(m_kernel);
            CloudElement element = obj.WebService.GetCloudElementElements()[0];
            obj.CurrentCloudElement = element;
            // With the default page language the saved route keeps whatever preview is set.
            element.route.preview = "same-language";
            Assert.Contains("same-language", Saved(obj));
            m_kernel.PageLanguage = "fr";
            // Once the page language is fr, saving a listed element rewrites its preview to the
            // service route with lang=fr and also stores fr as the route's page language.
            Assert.Contains("\"preview\":\"http://127.0.0.1:8765/elements/1.html?lang=fr\",", Saved(obj));
            Assert.Equal("fr", element.route.pageLang);
            element.id = 99;
            element.route.pageLang = "en";
            // Id 99 is not in the service list, so the save keeps this preview untouched even
            // though the page language is still fr.
            element.route.preview = "unlisted";
            Assert.Contains("unlisted", Saved(obj));
            obj.CurrentCloudElement = null;
            // With no element the whole save is the JSON literal null; Trim removes any trailing
            // line break from the writer.
            Assert.Equal("null", Saved(obj).Trim());
            // Loading that literal succeeds and leaves the object with no element.
            Assert.True(Load(obj, "null"));
            Assert.Null(obj.CurrentCloudElement);
        }

        [Fact]
        public void OpenRefusesUnreadableData()
        {
            OBJServiceCloudElement obj = Host.Place(m_kernel);
            // Truncated JSON and empty input must both make Load return false rather than throw.
            Assert.False(Load(obj, "{\"id\": "));
            Assert.False(Load(obj, ""));
        }

        [Fact]
        public void ExportWritesTheIframeOrThePlaceholderAndTheCssRule()
        {
            OBJServiceCloudElement obj = Host.Place(m_kernel);
            StringWriter css = new StringWriter(), html = new StringWriter();
            int tab = 0;
            // The given rule comes through first and is followed by a rule that makes the instance
            // container fill the box with a transparent background.
            Assert.True(obj.ExportCSSObject(new KernFileIO.KernFileIO(css), "#CloudElement1{left:0px;}", "", "", 1, true, 0, 0, 250, 200));
            Assert.Equal("#CloudElement1{left:0px;}#CloudElement1 .webservice-instance-container{height: 100%; width: 100%; background: transparent;}", css.ToString().Trim());
            // With no element chosen, the layout export writes the placeholder image.
            obj.ExportHTMLLayoutObjectPre(new KernFileIO.KernFileIO(html), "", "", "", "", ref tab);
            obj.CurrentCloudElement = obj.WebService.GetCloudElementElements()[0];
            // After an element is chosen, the same call writes an iframe on its preview route.
            obj.ExportHTMLLayoutObjectPre(new KernFileIO.KernFileIO(html), "", "", "", "", ref tab);
            Assert.True(obj.ExportToDHTML(new KernFileIO.KernFileIO(html), "", ""));
            Assert.Equal(new[] { "<div id='CloudElement1'><img src='bidon.png'/></div>",
                "<div id='CloudElement1'><iframe src='http://127.0.0.1:8765/elements/1.html?lang=en' class='webservice-instance-container' frameborder='0' allowTransparency='true'></iframe></div>" },
                html.ToString().Trim().Split('\n').Select(l => l.Trim()));
            Assert.Equal("ServiceCloudElement {", obj.SetPageMarkerTag());
        }

        [Fact]
        public void DuplicateGetsItsOwnElement()
        {
            OBJServiceCloudElement obj = Host.Place(m_kernel);
            obj.CurrentCloudElement = obj.WebService.GetCloudElementElements()[0];
            OBJServiceCloudElement copy = Host.Place(m_kernel, name: "CloudElement2");
            // CopyFrom must give the copy an element of its own, so editing the copy's route below
            // leaves the source's preview ending in lang=en.
            copy.CopyFrom(obj);
            copy.CurrentCloudElement.route.preview = "changed";
            Assert.Equal(1, copy.CurrentCloudElement.id);
            Assert.EndsWith("lang=en", obj.CurrentCloudElement.route.preview);
        }

        [Fact]
        public void PropertyGridHidesLinkToolTipRollOverAndEventAction()
        {
            PropertyDescriptorCollection shown = TypeDescriptor.GetProperties(Host.Place(m_kernel).GetPropertyClass(), new[] { BrowsableAttribute.Yes });
            // Only properties marked browsable are collected, and none of the four host-level
            // names may be among them.
            Assert.Empty(new[] { "Link", "ToolTip", "RollOver", "Event_Action" }.Where(name => shown.Find(name, false) != null));
        }

        [Fact]
        public void PropertyBagSetsTheIdOfTheElementOnly()
        {
            OBJServiceCloudElement obj = Host.Place(m_kernel);
            // With no element present, the bag does not create one.
            obj.ApplyPropertyBag("{\"CloudElementId\": 7}");
            Assert.Null(obj.CurrentCloudElement);
            obj.CurrentCloudElement = new CloudElement { id = 1 };
            // With an element present, the bag changes its id only, here from 1 to 7.
            obj.ApplyPropertyBag("{\"CloudElementId\": 7}");
            Assert.Equal(7, obj.CurrentCloudElement.id);
        }
    }
}
