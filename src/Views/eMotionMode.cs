/*
 * Motion mode, with ABS fixed at 0 and REL at 1.
 */
namespace WeldingCommon.Views
{
    public enum eMotionMode { ABS = 0, REL = 1 }
}
