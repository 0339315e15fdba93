/*
 * Inputs read by SeqScannerCalibration: camera field of view, grid columns, rows and pitch, tilt
 * in degrees, offset limit, master offset added to each point, vision or laser mode, and the
 * one-step index.
 */
namespace WeldingCommon.Sequences;

using VisionCommon;

public class SeqScannerCalibration_InitParam : InitParam
{
    public FovInfo FovInfo { get; set; }

    public bool IsVisionCalibration { get; set; }

    public int ColumnCount { get; set; }

    public int RowCount { get; set; }

    public float UnitLength { get; set; }

    public float TiltingDegree { get; set; }

    public double CheckOffset { get; set; }

    public double MasterPosOffsetX { get; set; }

    public double MasterPosOffsetY { get; set; }

    public bool Is1StepCalibration { get; set; }

    public int oneStepCalibrationIndex { get; set; }
}
