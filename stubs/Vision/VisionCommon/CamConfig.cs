// Stand-in for the vision framework's camera config and scout tiles (VisionCommon.CamConfig, ChildBufRowCol,
// MotionPoint, DoublePoint, eCamId): plain data kept by the host's device manager.
using System.Collections.Generic;
using Aurora.Api;
using Aurora.Api.DataType;

namespace VisionCommon
{
    public enum eCamId
    {
        WeldingCam,
        Cam0,
        Cam1,
        Cam_1,
        CAMERA,
        eLaser,
        SCANNER_HEAD,
    }

    public partial class DoublePoint
    {
        public DoublePoint() { }
        public DoublePoint(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public partial class MotionPoint : DoublePoint
    {
        public MotionPoint() { }
        public MotionPoint(double x, double y) : base(x, y) { }
    }

    public partial class ChildBufRowCol
    {
        public MotionPoint MotorPos { get; set; } = new MotionPoint();
        public MotionPoint MotorPosOffset { get; set; } = new MotionPoint();
        public int RowIdx { get; set; }
        public int ColIdx { get; set; }
        public System.Drawing.Rectangle Rect { get; set; }
        public bool Enabled { get; set; } = true;
        public int PosIdx { get; set; }

        public object Clone()
        {
            ChildBufRowCol copy = (ChildBufRowCol)MemberwiseClone();
            copy.MotorPos = new MotionPoint(MotorPos.X, MotorPos.Y);
            copy.MotorPosOffset = new MotionPoint(MotorPosOffset.X, MotorPosOffset.Y);
            return copy;
        }
    }

    public partial class ChildImageConfig
    {
        public List<ChildBufRowCol> ChildBufRowCols { get; set; } = new List<ChildBufRowCol>();
        public int RowCnt { get; set; }
        public int ColCnt { get; set; }
    }

    public partial class CamConfig : IDeviceConfig
    {
        public ImageSize ImageSize { get; set; } = new ImageSize();
        public double ImageSizeRatioX { get; set; } = 1.0;
        public double ImageSizeRatioY { get; set; } = 1.0;
        public ChildImageConfig ChildImage { get; set; } = new ChildImageConfig();
    }
}
