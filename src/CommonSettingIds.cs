/*
 * Constants for setting keys. Most values equal their own identifier through nameof, and they must
 * match the keys that CommonEquipmentSetup.RegisterSettings passes to register.Invoke.
 */
using WeldingCommon.Settings;

namespace WeldingCommon
{
    /// <summary>
    /// 프로그램 사용시 필요한 env.json에 기록된 setting 문자열 ids
    /// </summary>
    public class CommonSettingIds
    {
        public const string Settings = nameof(Settings);
        public const string LaserSetting = nameof(LaserSetting);
        /// <summary>
        /// The value differs from the identifier; it is the same literal that RegisterSettings and
        /// RegisterDevices use.
        /// </summary>
        public const string SystemParameter = "SystemParameterTELVINIX";
        public const string LaserPowerCalParam = nameof(LaserPowerCalParam);
        public const string DoorInterlock = nameof(DoorInterlock);
        public const string UploadDatas = nameof(UploadDatas);
        public const string RmsDatas = nameof(RmsDatas);
        public const string Sequence = nameof(Sequence);
    }
}
