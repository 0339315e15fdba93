/*
 * Drives the scanner's laser pin as the vision trigger. SetTrigger looks up the "Scanner" device
 * and keeps it, and TriggerOn and TriggerOff write pin value 1 or 0 to that kept device, so
 * SetTrigger must run before either of them.
 */
using Aurora.Api;
using VisionCommon;
using AuroraLaserScanner;
using System;

namespace WeldingCommon.Vision.Adapter
{
    /// <summary>
    /// Trigger, LineScan, AreaScanLine 동작의 Trigger on/off adaptor
    /// 장비개발에서 구현해줌
    /// </summary>
    public class EquipTrigger : IEquipTrigger
    {
        private Logger _Logger = new Logger(typeof(EquipTrigger).Name);

        private Scanner _Scanner;

        public int SetTrigger(object param = null)
        {
            object device = VisionEnv.AuroraEnv.DeviceManager["Scanner"];
            _Scanner = device as Scanner;

            return 0;
        }

        public int SetSwTrigger(object param = null)
        {                     
            return 0;
        }

        public int SetHwTrigger(object param = null)
        {
            return 0;
        }

        public int TriggerOn()
        {
            try
            {
                _Scanner.SetLaserPinOut(1);
            }
            catch (Exception)
            {
                _Logger.FuncE();
                // Any exception from the scanner call is logged and returned as -1000000 instead
                // of being thrown to the caller.
                return -1000000;
            }

            return (int)eResult.OK;
        }

        public int TriggerOff()
        {
            try
            {
                _Scanner.SetLaserPinOut(0);
            }
            catch (Exception)
            {
                _Logger.FuncE();
                return -1000000;
            }

            return (int)eResult.OK;
        }

        public void TriggerOn(CamConfig camConfig)
        {
        }

        public void TriggerOff(CamConfig camConfig)
        {
        }
    }
}
