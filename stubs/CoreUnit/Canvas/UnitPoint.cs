// Stand-in for CoreUnit's canvas point (CoreUnit.Control.UserControl.Canvas.UnitPoint): a plain X/Y value in mm.
using System.Drawing;

namespace CoreUnit.Control.UserControl.Canvas
{
    public partial struct UnitPoint
    {
        public double X { get; set; }
        public double Y { get; set; }

        public UnitPoint(double x, double y) { X = x; Y = y; }
        public UnitPoint(PointF pt) : this(pt.X, pt.Y) { }
        public UnitPoint(UnitPoint pt) : this(pt.X, pt.Y) { }

        public static UnitPoint operator -(UnitPoint a, UnitPoint b) => new UnitPoint(a.X - b.X, a.Y - b.Y);

        public PointF ToPointF() => new PointF((float)X, (float)Y);

        // Turns this point by angle degrees (counter-clockwise, Y up) around center.
        internal UnitPoint RotatedAround(double angle, UnitPoint center)
        {
            double rad = angle * System.Math.PI / 180.0, c = System.Math.Cos(rad), s = System.Math.Sin(rad);
            double dx = X - center.X, dy = Y - center.Y;
            return new UnitPoint(center.X + dx * c - dy * s, center.Y + dx * s + dy * c);
        }

        public override string ToString() => $"({X}, {Y})";
    }
}
