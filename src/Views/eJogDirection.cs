/*
 * Jog direction with MINUS fixed at 0 and PLUS at 1.
 */
namespace WeldingCommon.Views
{
    public enum eJogDirection { MINUS = 0, PLUS = 1 }
}
