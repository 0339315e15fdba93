// Stand-in for CoreUnit's canvas draw-object interface (CoreUnit.Control.UserControl.Canvas.IDrawObject).
using System.Drawing;

namespace CoreUnit.Control.UserControl.Canvas
{
    public partial interface IDrawObject
    {
        PointF PF1 { get; }
        PointF PF2 { get; }
        int No { get; set; }
        bool Enabled { get; set; }
        // The 1-based form of the object's ScannerParamNo: the two are one value.
        int ScannerParamID { get; set; }
        IDrawObject Clone();
        // Translates by offset (mm).
        void Move(UnitPoint offset);
        // Turns by angle degrees, counter-clockwise with Y up, around center.
        void Rotate(float angle, UnitPoint center);
    }
}
