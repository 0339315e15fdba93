/*
 * Defines the integer alarm codes that AlarmManager raises and looks up in the alarm service,
 * which supplies each code's name and level. Codes are grouped by leading digits: 100000s for
 * system alarms, 200000s for sequence alarms, and 210000s for device and RMS alarms. A code's
 * number does not decide its severity. Whether an alarm is Fatal or Minor comes from the service's
 * description of that code.
 */
namespace WeldingCommon.Alarm
{
    /// <summary>
    /// Every code here is nonzero. AlarmManager.IsOccuredAlarm depends on this, because it treats a
    /// lookup result of 0 as "not present".
    /// </summary>
    public class AlarmCode
    {
        /// <summary>
        /// SYSTEM_HEADER has the same value as ALARM_HDD_LIMIT_C. Passing either one raises, checks
        /// or clears the same alarm entry.
        /// </summary>
        public const int SYSTEM_HEADER = 100000;
        /// <summary>
        /// The three HDD limit codes take consecutive values, 100000 to 100002, one per letter
        /// suffix.
        /// </summary>
        public const int ALARM_HDD_LIMIT_C = 100000;
        public const int ALARM_HDD_LIMIT_D = 100001;
        public const int ALARM_HDD_LIMIT_E = 100002;

        /// <summary>
        /// Each sequence owns a numeric block, and the last digits follow one pattern: +0
        /// ResultFailed, +1 DeviceNotReady, +2 InitVariableError, +3 CheckInitCondition, with extra
        /// codes from +4. MarkGrid starts at 200000, so its time-over code is 200000 + 4 = 200004.
        /// </summary>
        public const int ALARM_SEQUENCE_MarkGrid_ResultFailed = 200000;
        public const int ALARM_SEQUENCE_MarkGrid_DeviceNotReady = 200001;
        public const int ALARM_SEQUENCE_MarkGrid_InitVariableError = 200002;
        public const int ALARM_SEQUENCE_MarkGrid_CheckInitCondition = 200003;
        public const int ALARM_SEQUENCE_MarkGrid_TimeOverExcuteList = 200004;


        /// <summary>
        /// ScannerCalibration uses the block at 200100, 100 above MarkGrid, with the same offsets.
        /// </summary>
        public const int ALARM_SEQUENCE_ScannerCalibration_ResultFailed = 200100;
        public const int ALARM_SEQUENCE_ScannerCalibration_DeviceNotReady = 200101;
        public const int ALARM_SEQUENCE_ScannerCalibration_InitVariableError = 200102;
        public const int ALARM_SEQUENCE_ScannerCalibration_CheckInitCondition = 200103;

        /// <summary>
        /// The Scout, upload, cell-info and report sequences sit 100 apart from 201000 to 201400.
        /// For example, ScoutNormal DeviceNotReady is 201000 + 1 = 201001.
        /// </summary>
        public const int ALARM_SEQUENCE_ScoutNormal_ResultFailed = 201000;
        public const int ALARM_SEQUENCE_ScoutNormal_DeviceNotReady = 201001;
        public const int ALARM_SEQUENCE_ScoutNormal_InitVariableError = 201002;
        public const int ALARM_SEQUENCE_ScoutNormal_CheckInitCondition = 201003;

        public const int ALARM_SEQUENCE_ScoutFlyingVision_ResultFailed = 201100;
        public const int ALARM_SEQUENCE_ScoutFlyingVision_DeviceNotReady = 201101;
        public const int ALARM_SEQUENCE_ScoutFlyingVision_InitVariableError = 201102;
        public const int ALARM_SEQUENCE_ScoutFlyingVision_CheckInitCondition = 201103;

        public const int ALARM_SEQUENCE_UploadWeldingList_ResultFailed = 201200;
        public const int ALARM_SEQUENCE_UploadWeldingList_DeviceNotReady = 201201;
        public const int ALARM_SEQUENCE_UploadWeldingList_InitVariableError = 201202;
        public const int ALARM_SEQUENCE_UploadWeldingList_CheckInitCondition = 201203;
        /// <summary>
        /// This is the only extra UploadWeldingList code, at offset +4 after the four shared ones.
        /// </summary>
        public const int ALARM_SEQUENCE_UploadWeldingList_InvalidDrawingObject = 201204;

        public const int ALARM_SEQUENCE_ReceiveCellInfo_ResultFailed = 201300;
        public const int ALARM_SEQUENCE_ReceiveCellInfo_DeviceNotReady = 201301;
        public const int ALARM_SEQUENCE_ReceiveCellInfo_InitVariableError = 201302;
        public const int ALARM_SEQUENCE_ReceiveCellInfo_CheckInitCondition = 201303;

        public const int ALARM_SEQUENCE_ReportCellResult_ResultFailed = 201400;
        public const int ALARM_SEQUENCE_ReportCellResult_DeviceNotReady = 201401;
        public const int ALARM_SEQUENCE_ReportCellResult_InitVariableError = 201402;
        public const int ALARM_SEQUENCE_ReportCellResult_CheckInitCondition = 201403;


        /// <summary>
        /// TeachingRun and AutoRun each get a separate thousand, at 202000 and 203000, and keep the
        /// same offsets.
        /// </summary>
        public const int ALARM_SEQUENCE_TeachingRun_ResultFailed = 202000;
        public const int ALARM_SEQUENCE_TeachingRun_DeviceNotReady = 202001;
        public const int ALARM_SEQUENCE_TeachingRun_InitVariableError = 202002;
        public const int ALARM_SEQUENCE_TeachingRun_CheckInitCondition = 202003;

        public const int ALARM_SEQUENCE_AutoRun_ResultFailed = 203000;
        public const int ALARM_SEQUENCE_AutoRun_DeviceNotReady = 203001;
        public const int ALARM_SEQUENCE_AutoRun_InitVariableError = 203002;
        public const int ALARM_SEQUENCE_AutoRun_CheckInitCondition = 203003;
        public const int ALARM_SEQUENCE_AutoRun_HeavyAlarmOccured = 203004;

        /// <summary>
        /// Device codes use blocks of 100 from 210000: PLC 2100xx, scanner 2101xx, laser 2102xx,
        /// LBAD 2103xx, OCT 2104xx, chiller 2105xx and common IO 2106xx. Within a block, +1 means
        /// deactivated and +2 means disconnect. +3 is an error code for the scanner, laser, LBAD,
        /// OCT and chiller, EMO for the PLC, and a leak sensor for IO.
        /// </summary>
        public const int ALARM_DEVICE_PLC_DEACTIVATED = 210001;
        public const int ALARM_DEVICE_PLC_DISCONNECT = 210002;

        /// <summary>
        /// AlarmManager.IsPlcEmoAlarm reads the live PLC EMO bit directly and does not raise this
        /// code itself.
        /// </summary>
        public const int ALARM_DEVICE_PLC_EMO = 210003;

        public const int ALARM_DEVICE_SCANNER_DEACTIVATED = 210101;
            public const int ALARM_DEVICE_SCANNER_DISCONNECT = 210102;
            public const int ALARM_DEVICE_SCANNER_ERROR = 210103;

        /// <summary>
        /// The laser block runs to +7. IO-signal codes use +2 to +5, and the warning and error
        /// message codes use +6 and +7.
        /// </summary>
        public const int ALARM_DEVICE_LASER_DEACTIVATED = 210201;
            public const int ALARM_DEVICE_IO_LASER_DISCONNECT = 210202; //EVENT
            public const int ALARM_DEVICE_IO_LASER_ERROR = 210203;
            public const int ALARM_DEVICE_IO_LASER_WARNING = 210204;
            public const int ALARM_DEVICE_IO_LASER_EMO = 210205;
            public const int ALARM_DEVICE_LASER_WARNING_MSG = 210206;        // 방사출력시 나쁜 일들이 발생
            public const int ALARM_DEVICE_LASER_ERROR_MSG = 210207;

        public const int ALARM_DEVICE_LBAD_DEACTIVATED = 210301;
            public const int ALARM_DEVICE_LBAD_DISCONNECT = 210302;
            public const int ALARM_DEVICE_IO_LBAD_ERROR = 210303;
        

        public const int ALARM_DEVICE_OCT_DEACTIVATED = 210401;
            public const int ALARM_DEVICE_OCT_DISCONNECT = 210402;
            public const int ALARM_DEVICE_IO_OCT_ERROR = 210403;

        public const int ALARM_DEVICE_CHILLER_DEACTIVATED = 210501;
            public const int ALARM_DEVICE_CHILLER_DISCONNECT = 210502;
            public const int ALARM_DEVICE_CHILLER_ERROR = 210503;

        // CommonIO
        public const int ALARM_DEVICE_IO_IS_NULL = 210600;
        /// <summary>
        /// IO_IS_NULL takes offset +0 of the IO block. It is the only device block that uses +0.
        /// </summary>
        public const int ALARM_DEVICE_IO_DEACTIVATED = 210601;
        public const int ALARM_DEVICE_IO_DISCONNECT = 210602;

        // CommonIO
        public const int ALARM_DEVICE_IO_LEAK_SENSOR_DETECT_SCANNER = 210603;
        /// <summary>
        /// The two leak-sensor codes differ only in their source: 210603 is the scanner and 210604
        /// is the chiller.
        /// </summary>
        public const int ALARM_DEVICE_IO_LEAK_SENSOR_DETECT_CHILLER = 210604;

        // RMS
        public const int RMS_RECIPE_CHECK_REQUEST_TIMEOUT = 210700;
        /// <summary>
        /// Starting with the check-request timeout above, RMS codes run consecutively from 210700
        /// without the deactivated/disconnect pattern. The first four are timeouts on request,
        /// response or report exchanges.
        /// </summary>
        public const int RMS_RECIPE_EDIT_REQUEST_RESPONSE_TIMEOUT = 210701;
        public const int RMS_ACTIVATED_RECIPE_CHANGE_REQUEST_RESPONSE_TIMEOUT = 210702;
        public const int RMS_RECIPE_EDIT_REPORT_TIMEOUT = 210703;
        public const int RMS_PAGE_SETTING_NULL = 210704;
        public const int RMS_NOT_USED_OPTION = 210705;
    }
}
