// Stand-in for CoreUnit's canvas arc (CoreUnit.Control.UserControl.Canvas.Arc): centre, radius, start angle and a
// signed sweep in degrees (Y up; counter-clockwise positive, clockwise negative), lengths in mm.
using System;
using System.Drawing;

namespace CoreUnit.Control.UserControl.Canvas
{
    public partial class Arc : IDrawObject
    {
        public enum eDirection
        {
            COUNTER_CLOCK_WISE,
            CLOCK_WISE,
            CW = CLOCK_WISE,
        }

        private double _startAngle;
        private double _sweep;
        private eDirection _direction = eDirection.COUNTER_CLOCK_WISE;

        public UnitPoint Center { get; set; }
        public float Radius { get; set; }
        public int No { get; set; }
        public bool Enabled { get; set; } = true;
        public int ScannerParamNo { get; set; }
        public int ScannerParamID { get => ScannerParamNo + 1; set => ScannerParamNo = value - 1; }
        public bool MadebyRCC { get; set; }
        public bool RCCArc { get; set; }
        public float RCC_PowerRatio { get; set; } = 1.0f;

        public PointF CenterPointF => Center.ToPointF();

        // The sweep's sign follows the direction.
        public eDirection Direction
        {
            get => _direction;
            set
            {
                _direction = value;
                if ((value == eDirection.CLOCK_WISE) != (_sweep < 0)) _sweep = -_sweep;
            }
        }

        public float StartAngle
        {
            get => (float)_startAngle;
            set => _startAngle = value;
        }

        // Setting it keeps the start and the direction and sets the sweep to reach it.
        public float EndAngle
        {
            get => (float)Normalize(_startAngle + _sweep);
            set => _sweep = SweepTo(_startAngle, value);
        }

        // Signed; setting it also sets the direction (a zero sweep keeps it).
        public float SweepAngle
        {
            get => (float)_sweep;
            set
            {
                _sweep = value;
                if (value != 0) _direction = value < 0 ? eDirection.CLOCK_WISE : eDirection.COUNTER_CLOCK_WISE;
            }
        }

        public float AbsSweepAngle => (float)Math.Abs(_sweep);

        // Arc length. Setting it keeps the start and moves the end.
        public float Length
        {
            get => (float)(Radius * Math.Abs(_sweep) * Math.PI / 180.0);
            set => _sweep = (_direction == eDirection.CLOCK_WISE ? -1 : 1) * value / Radius * 180.0 / Math.PI;
        }

        // Setting PF1 keeps the end point and moves the start to the angle of the given point.
        public PointF PF1
        {
            get => PointAt(_startAngle);
            set
            {
                double end = _startAngle + _sweep;
                _startAngle = AngleOf(value);
                _sweep = SweepTo(_startAngle, end);
            }
        }

        // Setting PF2 keeps the start and moves the end to the angle of the given point.
        public PointF PF2
        {
            get => PointAt(_startAngle + _sweep);
            set => _sweep = SweepTo(_startAngle, AngleOf(value));
        }

        public IDrawObject Clone() => (Arc)MemberwiseClone();

        public void Move(UnitPoint offset) => Center = new UnitPoint(Center.X + offset.X, Center.Y + offset.Y);

        public void Rotate(float angle, UnitPoint center)
        {
            Center = Center.RotatedAround(angle, center);
            _startAngle = Normalize(_startAngle + angle);
        }

        private PointF PointAt(double deg)
        {
            double rad = deg * Math.PI / 180.0;
            return new PointF((float)(Center.X + Radius * Math.Cos(rad)), (float)(Center.Y + Radius * Math.Sin(rad)));
        }

        private double AngleOf(PointF pt) => Normalize(Math.Atan2(pt.Y - Center.Y, pt.X - Center.X) * 180.0 / Math.PI);

        private static double Normalize(double deg)
        {
            deg %= 360.0;
            return deg < 0 ? deg + 360.0 : deg;
        }

        // Sweep from start to end in this arc's direction, 0..360 (a hair short of a full turn counts as 0,
        // so float round-off at a cut point does not become a whole circle).
        private double SweepTo(double start, double end)
        {
            bool cw = _direction == eDirection.CLOCK_WISE;
            double d = Normalize(cw ? start - end : end - start);
            if (d > 360.0 - 1e-3) d = 0;
            return cw ? -d : d;
        }
    }
}
