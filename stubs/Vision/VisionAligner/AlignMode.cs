// Stand-in for the vision framework's aligner layer (VisionAligner.AlignMode, AlignDelta, StaticPoint,
// AlignerFactory): an aligner created by the class name the align recipe gives computes the delta between
// measured and reference points with the calculation the align info selects.
using System;
using System.Collections.Generic;
using System.Linq;
using VisionCommon;

namespace VisionAligner
{
    public class StaticPoint
    {
        public StaticPoint() { }
        public StaticPoint(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
    }

    public class AlignDelta
    {
        public StaticPoint Translation { get; set; } = new StaticPoint();
        public Angle T { get; set; } = Angle.CreateWithDegree(0);
    }

    public abstract class AlignMode
    {
        protected AlignMode(AlignInfo alignInfo) { AlignInfo = alignInfo; }

        public AlignInfo AlignInfo { get; }

        /// <summary>Runs the calculation AlignInfo.AlignType selects.</summary>
        public AlignDelta Align(List<DoublePoint> meaPoints, List<DoublePoint> refPoints)
        {
            int flipY = AlignInfo.FlipY;
            switch (AlignInfo.AlignType)
            {
                case eAlignType.T:
                    return CalculateT(meaPoints, refPoints, flipY);
                case eAlignType.T_ICP:
                    return CalculateT_ICP(meaPoints, refPoints, flipY);
                case eAlignType.XY:
                    {
                        AlignDelta t = CalculateT(meaPoints, refPoints, flipY);
                        return CalculateXY(meaPoints, refPoints, flipY, Centroid(refPoints), t.T);
                    }
                default:
                    {
                        AlignDelta t = CalculateT(meaPoints, refPoints, flipY);
                        return CalculateXYT(Centroid(meaPoints), Centroid(refPoints), flipY, Centroid(refPoints), t.T);
                    }
            }
        }

        private static DoublePoint Centroid(List<DoublePoint> points)
            => points.Count == 0 ? new DoublePoint() : new DoublePoint(points.Average(p => p.X), points.Average(p => p.Y));

        protected abstract AlignDelta CalculateT(List<DoublePoint> meaPoints, List<DoublePoint> refPoints, int flipY);

        protected abstract AlignDelta CalculateT_ICP(List<DoublePoint> meaPoints, List<DoublePoint> refPoints, int flipY);

        protected abstract AlignDelta CalculateXY(List<DoublePoint> meaPoints, List<DoublePoint> refPoints, int flipY, DoublePoint thetaOrigin, Angle alignT);

        protected abstract AlignDelta CalculateXYT(DoublePoint meaPoint, DoublePoint refPoint, int flipY, DoublePoint thetaOrigin, Angle theta);
    }

    public static class AlignerFactory
    {
        private static readonly Dictionary<string, AlignMode> _aligners = new Dictionary<string, AlignMode>();

        /// <summary>Creates the aligner of every align recipe, by the class name the recipe gives.</summary>
        public static void Register()
        {
            _aligners.Clear();
            foreach (AlignInfo alignInfo in VisionRecipeManager.GetAlignInfos())
            {
                AlignMode aligner = Create(alignInfo);
                if (aligner != null) _aligners[alignInfo.AlignId] = aligner;
            }
        }

        public static AlignMode Create(AlignInfo alignInfo)
        {
            Type type = TypeFinder.Find(alignInfo.AlignerName, typeof(AlignMode));
            return type == null ? null : (AlignMode)Activator.CreateInstance(type, alignInfo);
        }

        public static AlignMode GetAligner(string alignId) => _aligners.TryGetValue(alignId, out var a) ? a : null;
    }
}
