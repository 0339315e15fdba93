// Stand-in for the vision framework's align data (VisionCommon.AlignInfo, Angle).
using System;

namespace VisionCommon
{
    public enum eAlignType { T, T_ICP, XY, XYT }

    public class Angle
    {
        private Angle(double radian) { Radian = radian; }
        public double Radian { get; }
        public double Degree => Radian * 180.0 / Math.PI;
        public static Angle CreateWithDegree(double degree) => new Angle(degree * Math.PI / 180.0);
        public static Angle CreateWithRadian(double radian) => new Angle(radian);
    }

    /// <summary>What an aligner is built from: the sub-system, the aligner class (by name) and the calculation.</summary>
    public class AlignInfo
    {
        public string AlignId { get; set; }
        public string AlignerName { get; set; }
        public eAlignType AlignType { get; set; } = eAlignType.XYT;
        public int FlipY { get; set; } = 1;
        public SubSysInfo SubSysInfo { get; set; }
    }
}
