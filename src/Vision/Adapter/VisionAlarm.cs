/*
 * Raises alarms through the Aurora alarm service. The enum overload adds the alarm code to
 * AlarmBaseCode from the vision setting and calls the int overload. For example, base 5000 and an
 * enum value of 12 give alarm 5012.
 */
using Aurora.Api;
using VisionCommon;

namespace WeldingCommon.Vision.Adapter
{
    /// <summary>
    /// SetAlarm를 할때마다
    /// 설비 컨셉에 맞는 AlarmManager.SetAlarm을 호출
    /// </summary>
    public class VisionAlarm : IVisionAlarm
    {
        private readonly Logger _Logger = new Logger(typeof(VisionAlarm).Name);

        public int RegisterAlarm()
        {
            return 0;
        }

        /// <summary>
        /// Vision Recipe의 AlarmBaseCode + visionAlarmCode로 Usage Alarm을 찾아 설정
        /// </summary>
        public int SetAlarm(eVisionAlarmCode visionAlarmCode)
        {
            return SetAlarm(VisionSettingManager.VisionSetting.AlarmBaseCode + (int)visionAlarmCode);
        }

        public int SetAlarm(int alarmCode)
        {
            // The alarm is set with true. On success the code is logged and OK is returned; on
            // failure -1000000 is returned without logging.
            if (VisionEnv.AuroraEnv.AlarmService.SetAlarm(alarmCode, true))
            {
                _Logger.FuncI($"Alarm Set!! [{alarmCode}]");
                return (int)eResult.OK;
            }
            else
            {
                return -1000000;
            }
        }
    }
}
