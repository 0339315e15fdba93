// Stand-in for CoreUnit's scanner canvas as the screens use it (CoreUnit.Scanner.UserControl.ScannerCanvas): a
// Windows Forms control the teaching and auto pages host, its model's layers, and scale-to-fit, which keeps the
// area the objects take. It draws nothing.
using System.Drawing;
using System.Linq;
using CoreUnit.Control.UserControl.Canvas;

namespace CoreUnit.Scanner.UserControl.ScannerCanvas
{
    public partial class ScannerCanvasUserCtrl : System.Windows.Forms.UserControl
    {
    }

    public partial class CanvasView
    {
        // The area the objects take, set by the last scale-to-fit.
        public RectangleF FitArea { get; private set; }

        public void CommandScaleToFit()
        {
            PointF[] points = Model.Layers.SelectMany(l => l.Objects).SelectMany(o => new[] { o.PF1, o.PF2 }).ToArray();
            if (points.Length == 0)
            {
                FitArea = RectangleF.Empty;
                return;
            }
            float left = points.Min(p => p.X), top = points.Min(p => p.Y);
            FitArea = new RectangleF(left, top, points.Max(p => p.X) - left, points.Max(p => p.Y) - top);
        }
    }
}
