/*
 * Board type choice between RTC5 (0) and RTC6 (1), explicitly numbered.
 */
namespace WeldingCommon.Settings
{
    public enum eRTCBoardType
    {
        RTC5 = 0,
        RTC6 = 1,
    }
}
