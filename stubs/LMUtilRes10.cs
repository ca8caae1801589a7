// Stand-in for the host editor's LMUtilRes10 library: a separator line drawn with a shadow.
using System.Drawing;
using System.Windows.Forms;

namespace LMUtilRes10
{
    public class LMShadowLine : Control
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.DrawLine(SystemPens.ControlDark, 0, 0, Width, 0);
            e.Graphics.DrawLine(SystemPens.ControlLightLight, 0, 1, Width, 1);
        }
    }
}
