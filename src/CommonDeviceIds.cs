/*
 * String constants naming the devices, so that code can refer to each device through one shared
 * identifier instead of repeating literals.
 */
namespace WeldingCommon
{
    public class CommonDeviceIds
    {
        public const string Laser = "Laser";
        public const string LaserCleaner = "LaserCleaner";
        public const string Scanner = "Scanner";
        public const string SmcChiller = "SmcChiller";
        public const string PowerMeter = "PowerMeter";
        public const string Light = "Light";
        /// <summary>
        /// For this field and IODevice the value differs from the field name, so code comparing
        /// values must use "PLC" and "IO_Board".
        /// </summary>
        public const string PLCDevice = "PLC";
        public const string IODevice = "IO_Board";
        public const string CellTracker = "CellTracker";
        public const string LBAD = "LBAD";
        public const string OCT = "OCT";
        public const string CAS = "CAS";

        public const string AJIN = "AJIN";
        public const string AJINStageMotorZ = "AJINStageMotorZ";
    }
}
