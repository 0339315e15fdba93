/*
 * Adds no members. Complete fills the inherited Success flag from the stored result.
 */
namespace WeldingCommon.Sequences;

public class SeqScannerCalibration_OutParam : OutParam
{
    public SeqScannerCalibration_OutParam()
    {
    }
}
