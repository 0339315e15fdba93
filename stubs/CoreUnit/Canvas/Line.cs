// Stand-in for CoreUnit's canvas line (CoreUnit.Control.UserControl.Canvas.Line): a segment P1-P2 in mm.
using System;
using System.Drawing;

namespace CoreUnit.Control.UserControl.Canvas
{
    public partial class Line : IDrawObject
    {
        public UnitPoint P1 { get; set; }
        public UnitPoint P2 { get; set; }
        public float Width { get; set; }
        public Color Color { get; set; }
        public int No { get; set; }
        public bool Enabled { get; set; } = true;
        public int ScannerParamNo { get; set; }
        public int ScannerParamID { get => ScannerParamNo + 1; set => ScannerParamNo = value - 1; }
        public bool MadebyRCC { get; set; }
        public float RCC_PowerRatio { get; set; } = 1.0f;

        public Line(UnitPoint p1, UnitPoint p2, float width, Color color)
        {
            P1 = p1;
            P2 = p2;
            Width = width;
            Color = color;
        }

        public PointF PF1 => P1.ToPointF();
        public PointF PF2 => P2.ToPointF();

        // Length P1-P2. Setting it keeps P1 and the direction and moves P2.
        public double Distance
        {
            get => Math.Sqrt((P2.X - P1.X) * (P2.X - P1.X) + (P2.Y - P1.Y) * (P2.Y - P1.Y));
            set
            {
                double d = Distance;
                if (d == 0) return;
                P2 = new UnitPoint(P1.X + (P2.X - P1.X) * value / d, P1.Y + (P2.Y - P1.Y) * value / d);
            }
        }

        public IDrawObject Clone() => (Line)MemberwiseClone();

        public void Move(UnitPoint offset)
        {
            P1 = new UnitPoint(P1.X + offset.X, P1.Y + offset.Y);
            P2 = new UnitPoint(P2.X + offset.X, P2.Y + offset.Y);
        }

        public void Rotate(float angle, UnitPoint center)
        {
            P1 = P1.RotatedAround(angle, center);
            P2 = P2.RotatedAround(angle, center);
        }
    }
}
