/*
 * Gives typed access to a scanner's digital I/O. WriteDoBit and ReadDiBit cast the nested address
 * enums to the integer channel that the inherited _iOUnit writes or reads, and return its result
 * unchanged.
 */
using Aurora;
using Aurora.Api;
using AuroraDeviceCommon;
using AuroraDeviceCommon.Utils;
using AuroraIO;

namespace WeldingCommon.Devices.Laser
{
    public class PAIX_PrismaticScanner : IODevice
    {
        public PAIX_PrismaticScanner(IAuroraEnvironment auroraEnv, string deviceId, bool isSimul)
            : base(auroraEnv, deviceId, isSimul)
        {

        }

        public int WriteDoBit(ePrismaticDOAddress index, bool bit)
        {
            return _iOUnit.WriteDoBit((int)index, bit);
        }

        public bool ReadDiBit(ePrismaticDIAddress index)
        {
            return _iOUnit.ReadDiBit((int)index);
        }

        /// <summary>
        /// Output and input channels go through separate calls, so a DO member and a DI member may
        /// share a number: CoreLaser_Control and CoreLaser_Laser_Ready both use 9.
        /// </summary>
        public enum ePrismaticDOAddress
        {
            CoreLaser_Control = 9,
            CoreLaser_ErrorClearing = 10,
            RingLaser_Control = 13,
            RingLaser_ErrorClearing = 14,
            EX_Red_Control = 17
        }

        public enum ePrismaticDIAddress
        {
            CoreLaser_Laser_Ready = 9,
            CoreLaser_Error_State = 10,
            CoreLaser_Laser_Output_State = 11,
            CoreLaser_Control_Status = 12,
            RingLaser_Laser_Ready = 13,
            RingLaser_Error_State = 14,
            RingLaser_Laser_Output_State = 15,
            RingLaser_Control_Status = 23
        }
    }
}
