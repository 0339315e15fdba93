/*
 * Scout type: Normal (0) or FlyingVision (1), with fixed integer values.
 */
namespace WeldingCommon.Settings
{
    public enum eScoutType
    {
        Normal = 0,
        FlyingVision = 1,
    }
}
