// Stand-in for the parts of CoreUnit's scanner canvas the sequences use (CoreUnit.Control.UserControl.Canvas draw
// objects Dot, Spline, SnowMan, Arc3Point, ZigZag, hatching of Arc, HitUtil; CoreUnit.Scanner.UserControl.ScannerCanvas
// canvas model and weld parameters): plain geometry in mm, degrees counter-clockwise with Y up.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CoreUnit.Control.UserControl.Canvas;

namespace CoreUnit.Control.UserControl.Canvas
{
    public partial interface IDrawObject
    {
        // The object's kind by class name ("Line", "Dot", ...).
        string Type { get; }
    }

    public partial class Line { public string Type => nameof(Line); }

    public partial class Group
    {
        public string Type => nameof(Group);
        public int MarkingCount { get; set; } = 1;
    }

    public partial class Arc
    {
        public enum eHatchMarkType { EDGE_FIRST, EDGE_LAST, EDGE_LINE_FIRST }

        public string Type => nameof(Arc);
        public bool UseHatching { get; set; }
        public eHatchMarkType HatchMarkType { get; set; }
        // Distance between hatch arcs (mm).
        public float HatchPitch { get; set; } = 0.1f;
        public int InnerArcFlag { get; set; }

        // Concentric arcs inside this one, HatchPitch apart, from the outside in, same start, sweep and parameters.
        public List<IDrawObject> GetHatchObjects()
        {
            var list = new List<IDrawObject>();
            for (float r = Radius - HatchPitch; r > 1e-6f; r -= HatchPitch)
            {
                var arc = (Arc)Clone();
                arc.Radius = r;
                arc.UseHatching = false;
                list.Add(arc);
            }
            return list;
        }
    }

    // Base of the point-list objects: translation and rotation apply to every point.
    public abstract class PointsObject : IDrawObject
    {
        public int No { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Selected { get; set; }
        public int ScannerParamNo { get; set; }
        public int ScannerParamID { get => ScannerParamNo + 1; set => ScannerParamNo = value - 1; }
        public string Type => GetType().Name;
        public abstract PointF PF1 { get; }
        public abstract PointF PF2 { get; }
        protected abstract IEnumerable<List<UnitPoint>> Lists { get; }

        public virtual IDrawObject Clone()
        {
            var o = (PointsObject)MemberwiseClone();
            o.CopyLists();
            return o;
        }

        protected abstract void CopyLists();

        public void Move(UnitPoint offset) => Map(p => new UnitPoint(p.X + offset.X, p.Y + offset.Y));

        public void Rotate(float angle, UnitPoint center) => Map(p => p.RotatedAround(angle, center));

        protected virtual void Map(Func<UnitPoint, UnitPoint> f)
        {
            foreach (var list in Lists)
                for (int i = 0; i < list.Count; i++) list[i] = f(list[i]);
        }
    }

    public class Dot : PointsObject
    {
        public UnitPoint P1 { get; set; }
        public override PointF PF1 => P1.ToPointF();
        public override PointF PF2 => P1.ToPointF();
        protected override IEnumerable<List<UnitPoint>> Lists => Enumerable.Empty<List<UnitPoint>>();
        protected override void CopyLists() { }
        protected override void Map(Func<UnitPoint, UnitPoint> f) => P1 = f(P1);
    }

    public class Spline : PointsObject
    {
        public enum DrawWayType { FORWARD, REVERSE, ZIGZAG_FORWARD, ZIGZAG_REVERSE }

        // P1 the welded curve, P2 the tornado (return) curve.
        public List<UnitPoint> P1 { get; set; } = new List<UnitPoint>();
        public List<UnitPoint> P2 { get; set; } = new List<UnitPoint>();
        public DrawWayType DrawWay { get; set; }
        public bool SplineTornado { get; set; }
        public override PointF PF1 => P1.Count > 0 ? P1[0].ToPointF() : PointF.Empty;
        public override PointF PF2 => P1.Count > 0 ? P1[P1.Count - 1].ToPointF() : PointF.Empty;
        protected override IEnumerable<List<UnitPoint>> Lists => new[] { P1, P2 };
        protected override void CopyLists() { P1 = P1.ToList(); P2 = P2.ToList(); }
    }

    // A straight bead P1-P2 shaped by a head and a body wobble circle.
    public class SnowMan : PointsObject
    {
        public UnitPoint P1 { get; set; }
        public UnitPoint P2 { get; set; }
        public double TiltingAngle { get; set; }
        public double HeadPeriod { get; set; }
        public double BodyPeriod { get; set; }
        public double HeadDiameter { get; set; }
        public double BodyDiameter { get; set; }
        public override PointF PF1 => P1.ToPointF();
        public override PointF PF2 => P2.ToPointF();
        protected override IEnumerable<List<UnitPoint>> Lists => Enumerable.Empty<List<UnitPoint>>();
        protected override void CopyLists() { }
        protected override void Map(Func<UnitPoint, UnitPoint> f) { P1 = f(P1); P2 = f(P2); }

        public void LoadWobbelVectorForHead(ref List<double> vecX, ref List<double> vecY, int scale) => HitUtil.CircleVectors(HeadDiameter, scale, ref vecX, ref vecY);
        public void LoadWobbelVectorForBody(ref List<double> vecX, ref List<double> vecY, int scale) => HitUtil.CircleVectors(BodyDiameter, scale, ref vecX, ref vecY);
    }

    // Arc through three points: from P1 over P2 to P3.
    public class Arc3Point : PointsObject
    {
        public enum eDirection { COUNTER_CLOCK_WISE, CLOCK_WISE }

        public UnitPoint P1 { get; set; }
        public UnitPoint P2 { get; set; }
        public UnitPoint P3 { get; set; }
        public bool MadebyRCC { get; set; }
        public float RCC_PowerRatio { get; set; } = 1.0f;
        public override PointF PF1 => P1.ToPointF();
        public override PointF PF2 => P3.ToPointF();
        protected override IEnumerable<List<UnitPoint>> Lists => Enumerable.Empty<List<UnitPoint>>();
        protected override void CopyLists() { }
        protected override void Map(Func<UnitPoint, UnitPoint> f) { P1 = f(P1); P2 = f(P2); P3 = f(P3); }

        public PointF CenterPointF
        {
            get
            {
                double ax = P1.X, ay = P1.Y, bx = P2.X, by = P2.Y, cx = P3.X, cy = P3.Y;
                double d = 2 * (ax * (by - cy) + bx * (cy - ay) + cx * (ay - by));
                double ux = ((ax * ax + ay * ay) * (by - cy) + (bx * bx + by * by) * (cy - ay) + (cx * cx + cy * cy) * (ay - by)) / d;
                double uy = ((ax * ax + ay * ay) * (cx - bx) + (bx * bx + by * by) * (ax - cx) + (cx * cx + cy * cy) * (bx - ax)) / d;
                return new PointF((float)ux, (float)uy);
            }
        }

        public eDirection Direction => (P2.X - P1.X) * (P3.Y - P1.Y) - (P2.Y - P1.Y) * (P3.X - P1.X) < 0 ? eDirection.CLOCK_WISE : eDirection.COUNTER_CLOCK_WISE;

        // Signed sweep (deg) from P1 to P3 passing P2.
        public float SweepAngle
        {
            get
            {
                var c = new UnitPoint(CenterPointF);
                double a1 = HitUtil.RadiansToDegrees(HitUtil.LineAngleR(c, P1, 0)), a3 = HitUtil.RadiansToDegrees(HitUtil.LineAngleR(c, P3, 0));
                double ccw = ((a3 - a1) % 360 + 360) % 360;
                return (float)(Direction == eDirection.COUNTER_CLOCK_WISE ? ccw : ccw - 360);
            }
        }
    }

    // Lines joined by arcs: segment i marks to ArcStartPoints[i], turns around ArcCenterPoints[i] to ArcEndPoints[i]
    // and marks on to LineEndPoints[i].
    public class ZigZag : PointsObject
    {
        public enum eDrawDirection { COUNTER_CLOCK_WISE, CLOCK_WISE }

        public List<UnitPoint> ArcStartPoints { get; set; } = new List<UnitPoint>();
        public List<UnitPoint> ArcCenterPoints { get; set; } = new List<UnitPoint>();
        public List<UnitPoint> ArcEndPoints { get; set; } = new List<UnitPoint>();
        public List<UnitPoint> LineEndPoints { get; set; } = new List<UnitPoint>();
        public UnitPoint StartPoint { get; set; }
        public eDrawDirection DrawDirection { get; set; }
        public int ZigZagCount => LineEndPoints.Count;
        public override PointF PF1 => StartPoint.ToPointF();
        public override PointF PF2 => LineEndPoints.Count > 0 ? LineEndPoints[LineEndPoints.Count - 1].ToPointF() : PF1;
        protected override IEnumerable<List<UnitPoint>> Lists => new[] { ArcStartPoints, ArcCenterPoints, ArcEndPoints, LineEndPoints };
        protected override void CopyLists() { ArcStartPoints = ArcStartPoints.ToList(); ArcCenterPoints = ArcCenterPoints.ToList(); ArcEndPoints = ArcEndPoints.ToList(); LineEndPoints = LineEndPoints.ToList(); }
        protected override void Map(Func<UnitPoint, UnitPoint> f) { StartPoint = f(StartPoint); base.Map(f); }
    }

    public static class HitUtil
    {
        public static double RadiansToDegrees(double rad) => rad * 180.0 / Math.PI;

        // Angle (rad, 0..2pi) of the line from p1 to p2; angles within tolerance of zero count as zero.
        public static double LineAngleR(UnitPoint p1, UnitPoint p2, double tolerance)
        {
            double a = Math.Atan2(p2.Y - p1.Y, p2.X - p1.X);
            if (a < 0) a += 2 * Math.PI;
            return Math.Abs(a) <= tolerance ? 0 : a;
        }

        // The 16 relative steps (scanner bits) that walk a circle of the given diameter (mm) once.
        internal static void CircleVectors(double diameter, int bitsPerMm, ref List<double> vecX, ref List<double> vecY)
        {
            vecX = new List<double>();
            vecY = new List<double>();
            const int n = 16;
            double r = diameter / 2 * bitsPerMm;
            for (int i = 0; i < n; i++)
            {
                double a0 = 2 * Math.PI * i / n, a1 = 2 * Math.PI * (i + 1) / n;
                vecX.Add(r * (Math.Cos(a1) - Math.Cos(a0)));
                vecY.Add(r * (Math.Sin(a1) - Math.Sin(a0)));
            }
        }
    }
}

namespace CoreUnit.Scanner.UserControl.ScannerCanvas
{
    // The canvas's objects: the active layer's and the selection.
    public partial class CanvasModel
    {
        public CanvasLayer ActiveLayer { get; } = new CanvasLayer();
        public List<IDrawObject> SelectedObjects { get; set; } = new List<IDrawObject>();
    }

    public class CanvasLayer
    {
        public List<IDrawObject> Objects { get; set; } = new List<IDrawObject>();
    }

    public partial class CanvasView
    {
        public CanvasView(CanvasModel model) { Model = model; }
        public CanvasModel Model { get; }
    }

    public partial class ScannerCanvasUserCtrl
    {
        public ScannerCanvasUserCtrl() { Canvas = new CanvasView(Model); }
        public CanvasModel Model { get; } = new CanvasModel();
        public CanvasView Canvas { get; }
    }

    public partial class ScannerParam
    {
        public int No { get; set; }
        public double LaserFrequency { get; set; }
        public uint LaserPulseDuration { get; set; }
        public double LaserPower1 { get; set; }
        public double LaserPower2 { get; set; }
        public double MarkSpeed { get; set; }
        public double JumpSpeed { get; set; }
        public uint NumberOfCount { get; set; }
        public int LaserOnDelay { get; set; }
        public int LaserOffDelay { get; set; }
        public uint JumpDelay { get; set; }
        public uint MarkDelay { get; set; }
        public uint PolygonDelay { get; set; }
        public double SpotShotTime { get; set; }
        public double WobbelTransversal { get; set; }
        public double WobbelLongditudinal { get; set; }
        public double WobbelFrequency { get; set; }
        public int WobbelShape { get; set; }
        public bool ZigzagWobbelEnable { get; set; }
        public double TiltingAngle { get; set; }
        public double HeadPeriod { get; set; }
        public double BodyPeriod { get; set; }
        public bool UsePowerProfile { get; set; }
        public int PowerProfileID { get; set; }
        public bool RampingStartSlopeMode { get; set; }
        public bool RampingEndSlopeMode { get; set; }

        // Snow-man wobble: a head circle of WobbelTransversal and a body circle of WobbelLongditudinal (mm).
        public void LoadWobbelVectorForHead(ref List<double> vecX, ref List<double> vecY, int scale) => HitUtil.CircleVectors(WobbelTransversal, scale, ref vecX, ref vecY);
        public void LoadWobbelVectorForBody(ref List<double> vecX, ref List<double> vecY, int scale) => HitUtil.CircleVectors(WobbelLongditudinal, scale, ref vecX, ref vecY);

        // Zig-zag wobble: one period forth and back across WobbelTransversal, each leg lasting half a wobble period
        // (m_zigzagPeriod[0] is the lead-in); the mark speed becomes the speed along the legs.
        public List<double> m_zigzagPeriod { get; private set; } = new List<double>();
        public double zigzagTotalSpeed { get; private set; }

        public void CreateWobbelVectorForZigzagPointList()
        {
            double halfPeriodUs = WobbelFrequency > 0 ? 500000.0 / WobbelFrequency : 0;
            m_zigzagPeriod = new List<double> { 0, halfPeriodUs, halfPeriodUs };
            double advance = WobbelFrequency > 0 ? MarkSpeed / WobbelFrequency / 2 : 0;
            zigzagTotalSpeed = WobbelFrequency > 0 ? Math.Sqrt(advance * advance + WobbelTransversal * WobbelTransversal) * 2 * WobbelFrequency : MarkSpeed;
        }

        public void LoadZigZagWobbelVector(ref List<double> vecX, ref List<double> vecY, int scale)
        {
            vecX = new List<double> { 0, 0 };
            vecY = new List<double> { WobbelTransversal * scale, -WobbelTransversal * scale };
        }
    }
}
