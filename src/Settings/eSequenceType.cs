/*
 * Three sequence types, explicitly numbered 0 through 2 in declared order.
 */
namespace WeldingCommon.Settings
{
    public enum eSequenceType
    {
        Noraml = 0,
        RCC = 1,
        CellCenterOffset = 2,
    }
}
