/*
 * Holds the switches and values for the monitoring and welding sequence as a settings item: which
 * devices are watched for alarms, whether each is watched through IO, which welding steps run,
 * vision score limits, light levels and vision folders. It has no logic; every member is an
 * auto-property with a default in its initializer, so a new instance starts with monitoring and
 * every device flag on, every WithIO flag off and every optional Use step off.
 */
using Aurora.Api;
using WeldingCommon.Utils;

namespace WeldingCommon.Settings
{
    /// <summary>
    /// 기구물 동작 Sequence 사용 여부 Set
    /// </summary>
    public class SequenceSetting : ISettingItem
    {
        [PropertyTools.DataAnnotations.Category("Monitoring Sequence")]
        public bool PlcMonitor { get; set; } = true;
        public bool AlarmMonitor { get; set; } = true;

        [PropertyTools.DataAnnotations.Category("Alarm Monitoring Device")]
        public bool PlcActivated { get; set; } = true;
        public bool PlcActivatedLive { get; set; } = true;
        public bool ScannerActivated { get; set; } = true;
        /// <summary>
        /// Each device has a plain Activated flag and a WithIO flag, and only the WithIO ones
        /// default to false.
        /// </summary>
        public bool ScannerActivatedWithIO { get; set; } = false;
        public bool LaserActivated { get; set; } = true;
        public bool LaserActivatedWithIO { get; set; } = false;
        public bool LbadActivated { get; set; } = true;
        public bool LbadActivatedWithIO { get; set; } = false;
        public bool OctActivated { get; set; } = true;
        public bool OctActivatedWithIO { get; set; } = false;
        public bool ChillerActivated { get; set; } = true;
        public bool ChillerActivatedWithIO { get; set; } = false;
        /// <summary>
        /// The leak sensor has only a WithIO flag and no plain Activated flag beside it.
        /// </summary>
        public bool LeakSensorActivatedWithIO { get; set; } = false;

        [PropertyTools.DataAnnotations.Category("WeldingSequence")]

        public bool UseCellReport { get; set; } = false;
        public bool UseImageAcquire { get; set; } = false;
        public int ImageAcquireDelayTime { get; set; } = 1000;

        public bool UseWeldResultImage { get; set; } = false;
        public bool UseCellOffset { get; set; } = false;

        public bool UseSubPatternOnFailure { get; set; } = false;
        public bool UseExistOffset { get; set; } = false;

        /// <summary>
        /// Defaults to 0.3, and this class does no range check on it.
        /// </summary>
        public double CellOffsetLimit
        {
            get; set;
        } = 0.3;

        /// <summary>
        /// Both score limits default to 85 and are set separately; nothing here enforces an order
        /// between them.
        /// </summary>
        public double FirstLimitScore
        {
            get;set;
        } = 85;

        public double SecondLimitScore
        {
            get; set;
        } = 85;

        public bool UsePageChangeMode
        {
            get;set;
        } = false;
        /// <summary>
        /// Defaults to 1, with no bound against any page count in this class.
        /// </summary>
        public int LastPageNo
        {
            get; set;
        } = 1;

       [PropertyTools.DataAnnotations.DisplayName("NG(Vision 검출 or Limit Over)인 경우 미용접")]
        public bool UseNgCellSkip
        {
            get; set;
        } = false;

        /// <summary>
        /// Both light values default to 255, and neither is clamped here.
        /// </summary>
        [PropertyTools.DataAnnotations.DisplayName("비전 보상 시 사용할 조명값")]
        public int CompensationLightValue
        {
            get;set;
        } = 255;

        [PropertyTools.DataAnnotations.DisplayName("기본 조명값")]
        public int LightValue
        {
            get;
            set;
        } = 255;

        /// <summary>
        /// The default folders are absolute drive paths held only as strings; nothing here checks
        /// that they exist.
        /// </summary>
        public string VisionFolderName
        {
            get;
            set;
        } = @"D:\TELVINIXConfig\_vision\ModelFinder";

        public string WeldResultFolderName
        {
            get;
            set;
        } = @"D:\TELVINIXConfig\_vision\WeldResult";

        [PropertyTools.DataAnnotations.DisplayName("B-Line Hook Marking Use")]
        public bool BLineHookMarkingUse
        {
            get;set;
        } = false;
        /// <summary>
        /// Group Raming 진행 여부 확인.
        /// </summary>
        [PropertyTools.DataAnnotations.DisplayName("Group Raming Use")]
        public bool GroupRamingUse
        {
            get;set;
        } = false;
    }
}
