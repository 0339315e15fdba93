/*
 * Two object generation modes, pinned to integer values 0 and 1.
 */
namespace WeldingCommon.Settings
{
    public enum eObjectGenType
    {
        ArcByAngle = 0,
        FitArcsAndLines = 1,
    }
}
