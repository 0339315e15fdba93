/*
 * View name constants. nameof yields each identifier's own text, so renaming such a constant
 * changes its value as well, and any stored or looked-up name must follow. Several constants are
 * literals instead, with spaces, slashes or unrelated text, and these must be matched exactly as
 * written.
 */
namespace WeldingCommon
{
    /// <summary>
    /// 프로그램 화면 출력에 필요한 사용자 이름
    /// </summary>
    public class CommonViewIds
    {
        public const string Recipe = nameof(Recipe);
        public const string RecipeChangeHistory = nameof(RecipeChangeHistory);
        public const string RecipeEditor = nameof(RecipeEditor);
        public const string ModelEditor = nameof(ModelEditor);
        /// <summary>
        /// Contains a space, so the value is not the identifier's text.
        /// </summary>
        public const string AutoRun = "Auto Run";
        public const string Setting = nameof(Setting);
        public const string AutoBackupView = nameof(AutoBackupView);
        public const string LogSetting = nameof(LogSetting);
        public const string Camera = nameof(Camera);
        public const string Manual = nameof(Manual);
        public const string Monitoring = nameof(Monitoring);
        public const string Device = nameof(Device);
        public const string Alarm = nameof(Alarm);
        public const string History = nameof(History);
        public const string Description = nameof(Description);
        public const string Laser = nameof(Laser);
        public const string Calibration = nameof(Calibration);
        public const string Scanner = nameof(Scanner);
        public const string Power = nameof(Power);
        public const string Teaching = nameof(Teaching);
        public const string PixelResolution = nameof(PixelResolution);
        /// <summary>
        /// This value and OCT below contain a slash, so they are not plain identifiers.
        /// </summary>
        public const string ScannerCamera = "ScannerCamera/Operation";
        public const string OCT = "OCT/Operation";
        public const string LBAD = nameof(LBAD);
        /// <summary>
        /// The value has no textual relation to the identifier name.
        /// </summary>
        public const string ConvEdgeObject = "RCC"; // Resolution Chart Calibration
        public const string ModelFinder = nameof(ModelFinder);
        public const string ScannerOperation = nameof(ScannerOperation);
        public const string TestDevice = nameof(TestDevice);
        public const string TestSequence = nameof(TestSequence);
        public const string PLCBitMonitoring = nameof(PLCBitMonitoring);
        public const string PLCWordMonitoring = nameof(PLCWordMonitoring);
        public const string IOInterfaceView = nameof(IOInterfaceView);
        /// <summary>
        /// Contains a space, unlike the identifier.
        /// </summary>
        public const string PowerCalProfile = "Power Profile";
        /// <summary>
        /// The string is used exactly as written; any lookup must match it character for character.
        /// </summary>
        public const string VisionLaserCal= "Vision/Laser Calibraion";
        public const string StreamDevice = nameof(StreamDevice);
    }
}
