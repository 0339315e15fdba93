// Stand-in for CoreUnit's canvas line (CoreUnit.Control.UserControl.Canvas.Line): the scanner calibration screen
// builds its cross lines empty and sets the ends, selection and object offset afterwards.
using System.Drawing;

namespace CoreUnit.Control.UserControl.Canvas
{
    public partial class Line
    {
        public Line() { }

        public bool Selected { get; set; }
        public PointF ObjectOffset { get; set; }
    }
}
