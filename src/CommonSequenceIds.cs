/*
 * String identifiers for sequences and monitors, plus, in EquipEvent, event names for boot
 * completion and working-position updates. Each value equals its field name.
 */
namespace WeldingCommon
{
    public class CommonSequenceIds
    {
        public const string SeqManualRunRCC = "SeqManualRunRCC";
        public const string SeqMarkGrid = "SeqMarkGrid";
        public const string SeqScannerCalibration = "SeqScannerCalibration";
        public const string SeqReceiveCellInfo = "SeqReceiveCellInfo";
        public const string SeqReportCellResult = "SeqReportCellResult";
        public const string SeqScoutFlyingVision = "SeqScoutFlyingVision";
        public const string SeqScoutNormal = "SeqScoutNormal";

        public const string SeqUploadWeldingList = "SeqUploadWeldingList";
        public const string SeqExecutePlcBitInterface = "SeqExecutePlcBitInterface";
        public const string SeqExecutePlcBitInterfaceForStatusChange = "SeqExecutePlcBitInterfaceForStatusChange";
        public const string SeqCheckWeldingComplete = "SeqCheckWeldingComplete";
        public const string SeqTeachingRun = "SeqTeachingRun";
        public const string SeqComponentTeachingRun = "SeqComponentTeachingRun";

        public const string SeqWaitWeldOrChangePage = "SeqWaitWeldOrChangePage";
        /// <summary>
        /// These two entries have no Seq prefix, unlike the others in this class.
        /// </summary>
        public const string PLCMonitor = "PLCMonitor";
        public const string AlarmMonitor = "AlarmMonitor";
        public const string SeqAutoRun = "SeqAutoRun";
    }

    /// <summary>
    /// Status uses WORKING_POS_UPDATED from here as the event name it publishes when the working
    /// position changes.
    /// </summary>
    public class EquipEvent
    {
        /// <summary>
        /// This is an event name string, separate from the bool field of the same name in Status,
        /// which holds the boot flag itself.
        /// </summary>
        public const string BOOT_COMPLETED = "BOOT_COMPLETED";
        public const string WORKING_POS_UPDATED = "WORKING_POS_UPDATED";
    }
}
