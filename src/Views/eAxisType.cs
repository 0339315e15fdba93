/*
 * X and Y axis choice; implicit values are 0 and 1.
 */
namespace WeldingCommon.Views
{
    public enum eAxisType { AXIS_X, AXIS_Y }
}
