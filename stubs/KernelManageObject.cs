// Stand-in for the host editor's KernelManageObject library: the base class of every page object
// plug-in. Only the members that src/ uses; each virtual does nothing until a plug-in overrides it.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LitJson;

namespace KernelManageObject
{
    public class CLMManageObject
    {
        /// <summary>The host's wrapper of the object on the page (a CLMObject), handed to Init.</summary>
        public object m_privateobjectwrp;

        /// <summary>The host keeps one element tab control per plug-in dll, shared by all its objects.</summary>
        protected static Dictionary<string, object> m_tabelems = new Dictionary<string, object>();

        public bool SupportsApparition;

        /// <summary>Path, relative to the exported page, of the host's placeholder image.</summary>
        public string GetBidonImagePathForHTML()
        {
            return "bidon.png";
        }

        /// <summary>The host hands a property bag (JSON) to the object.</summary>
        public void ApplyPropertyBag(string json)
        {
            JsonData bag = JsonMapper.ToObject(json);
            ApplyPropertyBagToObject(ref bag);
        }

        protected virtual void ApplyPropertyBagToObject(ref JsonData jsonDataContent) { }
        public virtual void Init(object objet) { }
        public virtual void Destroy() { }
        public virtual string ObjectName { get { return ""; } }
        public virtual bool Load(KernFileIO.KernFileIO fio) { return false; }
        public virtual bool Save(KernFileIO.KernFileIO fio) { return false; }
        public virtual string SetPageMarkerTag() { return ""; }
        public virtual void Draw(Graphics graf, int xi, int yi, int wi, int hi) { }
        public virtual void DrawThumbnail(Graphics graf, int wi, int hi) { }
        public virtual bool ExportCSSObject(KernFileIO.KernFileIO fio, string strCSSObj, string strCSSFrame, string userid, int zindex, bool visible, int x, int y, int w, int h) { return false; }
        public virtual bool ExportHTMLLayoutObjectPre(KernFileIO.KernFileIO fio, string strFrameStart, string strFrameEnd, string alt, string userid, ref int tab) { return false; }
        public virtual bool ExportToDHTML(KernFileIO.KernFileIO fio, string userid, string strBaseParam) { return false; }
        public virtual string GetPresetName() { return ""; }
        public virtual object GetPropertyClass() { return null; }
        public virtual void ShowTabElement(TabPage tab) { }
        public virtual void SetTabOptions(object tab) { }
        public virtual void SetTabPosition(object tab) { }
        public virtual void SetTabActions(object tab) { }
        public virtual void CopyFrom(CLMManageObject obj) { }
        public virtual void GetDefaultWH(ref int w, ref int h) { }
        public virtual int WantLink() { return 1; }
        public virtual bool WantDefaultMouseEvents() { return true; }
        public virtual bool WantDefaultVisualActions() { return true; }
        public virtual bool WantDefaultControlBarActions() { return true; }
        public virtual void ReGenerate() { }
        public virtual void GetAnchorFlags(ref bool bMove, ref bool bForceProportional, ref bool bLeft, ref bool bTop, ref bool bRight, ref bool bBottom) { }
    }
}
