/*
 * Runs a polling loop that checks each enabled device for fault conditions and reports them as
 * alarm codes through AlarmManager. Builder wires the nodes into a cycle. StartNode loads the
 * settings and fetches the devices once. After that, LoopFirstNode, a 100 ms wait and the device
 * checks repeat in a fixed order until the context is stopped. Devices and settings live in static
 * fields, so every sequence made by Builder shares them, and the check nodes read whatever
 * StartNode and LoopFirstNode last stored. Every check returns Ok, so a fault only raises alarms
 * and never changes the flow.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using WeldingCommon.Alarm;
using WeldingCommon.Devices;
using WeldingCommon.Settings;

using Aurora.Api;
using AuroraChiller;
using AuroraIO.AJINEXTEK;
using AuroraIO;
using AuroraLaser;
using AuroraLaserScanner;
using AuroraOCT;
using AuroraLBAD;

using static WeldingCommon.Alarm.AlarmManager;

namespace WeldingCommon.Sequences
{
    internal class AlarmMonitoring
    {
        #region Private Member
        /// <summary>
        /// Sequencd Total
        /// </summary>
        ///
        private const string SEQ_START = "SEQ START";
        /// <summary>
        /// Node ids given to SequenceBuilder and reused in Flows. LoopFirstNode also returns
        /// SEQ_WAIT_TIME as its chosen branch, so these strings must stay identical wherever they
        /// appear.
        /// </summary>
        private const string SEQ_LoopFirst = "SEQ Loop First";
        private const string SEQ_WAIT_TIME = "SEQ Wait Time";
        public const string CHECK_ALARM_PLC = "Check Alarm PLC";
        public const string CHECK_ALARM_SCANNER = "Check Alarm Scanner";
        public const string CHECK_ALARM_LASER = "Check Alarm Laser";
        public const string CHECK_ALARM_LBAD = "Check Alarm LBAD";
        public const string CHECK_ALARM_OCT = "Check Alarm OCT";
        public const string CHECK_ALARM_CHILLER = "Check Alarm Chiller";
        public const string CHECK_ALARM_LEAK_SENSOR = "Check Alarm LeakSensor";

        /// <summary>
        /// Used only by CheckAlarmScanner, to record a non-zero scanner error code.
        /// </summary>
        private static readonly Logger Log = new Logger(typeof(AlarmMonitoring).Name);

        #region Settings
        /// <summary>
        /// Read from the "Sequence" setting at start and again on every loop pass. Its Activated
        /// flags gate every check below.
        /// </summary>
        private static SequenceSetting _SequenceSetting;
        #endregion

        /// <summary>
        /// Devices
        /// </summary>
        #region Devices
        private static PLCController _Plc;
        /// <summary>
        /// These stay null until InitDev assigns them, and each is assigned only when its flag is
        /// on. Being static, they keep their last value across runs.
        /// </summary>
        private static Scanner _Scanner;
        private static Laser _Laser;
        private static IODevice _IO;
        private static SmcChiller _Chiller;
        private static OCT _OCT;
        private static LBAD _LBAD;
        #endregion
        #endregion

        #region Public Method
        #region Constant
        /// <summary>
        /// Compared against Stopwatch.ElapsedMilliseconds, so 200000 means 200 seconds. The live
        /// check blocks the whole loop for that long.
        /// </summary>
        public const int TIMEOUT_PLC_LIVE_CHECK = 200000; // ms
        #endregion

        public static SequenceBuilder Builder()
        {
            SequenceBuilder builder = new SequenceBuilder();

            builder.AddAction(SEQ_START, StartNode);
            builder.AddDecision(SEQ_LoopFirst, LoopFirstNode);
            builder.AddAction(SEQ_WAIT_TIME, WaitTime);
            builder.AddAction(CHECK_ALARM_PLC, CheckAlarmPLC);
            builder.AddAction(CHECK_ALARM_SCANNER, CheckAlarmScanner);
            builder.AddAction(CHECK_ALARM_LASER, CheckAlarmLaser);
            builder.AddAction(CHECK_ALARM_LBAD, CheckAlarmLBAD);
            builder.AddAction(CHECK_ALARM_OCT, CheckAlarmOCT);
            builder.AddAction(CHECK_ALARM_CHILLER, CheckAlarmChiller);
            builder.AddAction(CHECK_ALARM_LEAK_SENSOR, CheckAlarmLeakSensor);

            //Normal Flow
            builder.Flows(
                builder.Init
                > builder[SEQ_START]
                > builder[SEQ_LoopFirst]
                > builder[SEQ_WAIT_TIME]
                > builder[CHECK_ALARM_PLC]
                > builder[CHECK_ALARM_SCANNER]
                > builder[CHECK_ALARM_LASER]
                > builder[CHECK_ALARM_LBAD]
                > builder[CHECK_ALARM_OCT]
                > builder[CHECK_ALARM_CHILLER]
                > builder[CHECK_ALARM_LEAK_SENSOR]
                > builder[SEQ_LoopFirst]
            );
            // The chain above loops from the leak sensor check back to LoopFirst, and this edge
            // gives LoopFirst its way out to Final. LoopFirstNode returns SEQ_WAIT_TIME to stay in
            // the loop and "#FINAL#" once the context is stopped.
            builder.Flows(builder[SEQ_LoopFirst] > builder.Final);

            // Event
            builder.OnStopped(OnStopped);
            builder.OnForceError(OnForceError);
            return builder;
        }
        #endregion

        #region Private Method
        #region Do Action
        /// <summary>
        /// Entry node, run once before the loop. It fixes which devices the checks can see for the
        /// whole run.
        /// </summary>
        private static SequenceActionResult StartNode(SequenceContext context, string id, SequenceActionResult param)
        {
            // 1. Get Modules
            _SequenceSetting = context.GetSetting<SequenceSetting>("Sequence");

            // Must come after the settings read above, because InitDev reads its flags; on a first
            // run _SequenceSetting is null until that read.
            InitDev(context);

            return SequenceAction.Ok();
        }

        /// <summary>
        /// Fields for disabled devices are left as they were, not cleared, so a device fetched in
        /// an earlier run stays referenced; the checks still skip it because they also test the
        /// flag. The getters cast with as, so a device of another type gives null, which the checks
        /// treat as nothing to check.
        /// </summary>
        private static void InitDev(SequenceContext context)
        {
            if (_SequenceSetting.PlcActivated)
                _Plc = context.GetPLC();

            if (_SequenceSetting.ScannerActivated)
                _Scanner = context.GetLaserScanner();

            if (_SequenceSetting.LaserActivated)
                _Laser = context.GetLaser();

            if (_SequenceSetting.LbadActivated)
                _LBAD = context.GetLBAD();

            if (_SequenceSetting.OctActivated)
                _OCT = context.GetOCT();

            if (_SequenceSetting.ChillerActivated)
                _Chiller = context.GetChiller();

            // One IO board serves every IO-based check, so it is fetched when any WithIO flag is
            // on. CheckDeviceIO is only reached under one of these flags.
            if (_SequenceSetting.ScannerActivatedWithIO || _SequenceSetting.LaserActivatedWithIO ||
                _SequenceSetting.LbadActivatedWithIO || _SequenceSetting.OctActivatedWithIO ||
                _SequenceSetting.ChillerActivatedWithIO || _SequenceSetting.LeakSensorActivatedWithIO)
                _IO = context.GetIOUnit();
        }

        /// <summary>
        /// Decision node at the top of each pass. The while body returns on its first iteration, so
        /// it acts as a single test of context.Stopped. Reloading the settings here means switching
        /// a device flag off takes effect on the next pass. Switching one on only helps if
        /// StartNode already fetched that device.
        /// </summary>
        private static string LoopFirstNode(SequenceContext context, string id, ICollection<string> branches,
            SequenceActionResult param)
        {
            while (!context.Stopped)
            {
                _SequenceSetting = context.GetSetting<SequenceSetting>("Sequence");

                return SEQ_WAIT_TIME;
            }

            return "#FINAL#";
        }

        private static SequenceActionResult WaitTime(SequenceContext context, string id, SequenceActionResult param)
        {
            // Sets the pace of the loop: one pass takes at least 100 ms plus the time of the
            // checks. For example, when every check returns at once, that gives about ten passes a
            // second.
            Thread.Sleep(100);

            return SequenceAction.Ok();
        }

        /// <summary>
        /// The live check waits for up to TIMEOUT_PLC_LIVE_CHECK for the PLC live bit, and raises
        /// the PLC disconnect alarm when it stays off that long.
        /// </summary>
        private static SequenceActionResult CheckAlarmPLC(SequenceContext context, string id, SequenceActionResult param)
        {
            if (_Plc == null || !_SequenceSetting.PlcActivated)
                return SequenceAction.Ok();

            if (_Plc.IsSimul)
                return SequenceAction.Ok();

            // Unlike the other devices, an inactive PLC returns without raising any alarm.
            if (!_Plc.IsActivated)
            {
                return SequenceAction.Ok();
            }

            // An active PLC is only read when PlcActivatedLive is set; otherwise it passes with no
            // read at all.
            if (_SequenceSetting.PlcActivatedLive)
            {
                // Live check
                var sw = Stopwatch.StartNew();

                // Polls every 10 ms until the live bit reads true, the timeout passes or the
                // context is stopped; a stop exits quietly with no alarm. For example, a bit that
                // never comes on gives one disconnect alarm after just over 200000 ms, then the
                // pass goes on to the scanner check.
                while (!context.Stopped)
                {
                    // PLC alive bit
                    var PlcLive = _Plc.ReadBit(PLCController.eCommonBitInput.PLC_LIVE_STATUS);
                    // Item2 of the ReadBit result is taken as the bit state.
                    if (PlcLive.Item2)
                    {
                        break;
                    }

                    if (sw.ElapsedMilliseconds > TIMEOUT_PLC_LIVE_CHECK)
                    {
                        Alarm.AlarmManager.Alarm(AlarmCode.ALARM_DEVICE_PLC_DISCONNECT);
                        break;
                    }
                    Thread.Sleep(10);
                }
            }
            return SequenceAction.Ok();
        }

        private static SequenceActionResult CheckAlarmScanner(SequenceContext context, string id, SequenceActionResult param)
        {
            if (_Scanner == null || !_SequenceSetting.ScannerActivated)
                return SequenceAction.Ok();

            if (_Scanner.IsSimul)
                return SequenceAction.Ok();

            // A deactivated scanner raises its alarm and returns before GetLastError, so a pass
            // raises at most one scanner alarm.
            if (!_Scanner.IsActivated)
            {
                Alarm.AlarmManager.Alarm(AlarmCode.ALARM_DEVICE_SCANNER_DEACTIVATED);
                return SequenceAction.Ok();
            }

            uint error = _Scanner.GetLastError();

            // Any non-zero value counts as an error. The raw code goes to the log, since the alarm
            // code alone does not carry it.
            if (error != 0)
            {
                Alarm.AlarmManager.Alarm(AlarmCode.ALARM_DEVICE_SCANNER_ERROR);
                Log.E($"Scanner Error Code : {error}");
            }

            return SequenceAction.Ok();
        }

        private static SequenceActionResult CheckAlarmLaser(SequenceContext context, string id, SequenceActionResult param)
        {
            if (_Laser == null || !_SequenceSetting.LaserActivated)
                return SequenceAction.Ok();

            if (_Laser.IsSimul)
                return SequenceAction.Ok();

            if (!_Laser.IsActivated)
            {
                Alarm.AlarmManager.Alarm(AlarmCode.ALARM_DEVICE_LASER_DEACTIVATED);
                return SequenceAction.Ok();
            }

            // A lost connection raises an alarm but does not return, so the IO bits are still read
            // in the same pass.
            if (!_Laser.GetConnected())
            {
                Alarm.AlarmManager.Alarm(AlarmCode.ALARM_DEVICE_IO_LASER_DISCONNECT);
            }

            if (_SequenceSetting.LaserActivatedWithIO)
            {
                // CheckDeviceIO raises its own alarm and returns false when the IO board is null
                // or inactive, so the bit reads below never touch a null _IO.
                if (CheckDeviceIO())
                {
                    // The four tests are independent ifs, so one pass can raise several laser
                    // alarms. ADI7 reading false raises the same disconnect code as a failed
                    // GetConnected.
                    if (!_IO._iOUnit.ReadDiBit(
                            (int)(AjinIO.IOModuleInfo.eADIAddress
                                      .ADI7))) // Resource : ON -> Off : No Resource, On : IDLE 고정으로 On
                    {
                        Alarm.AlarmManager.Alarm(AlarmCode.ALARM_DEVICE_IO_LASER_DISCONNECT);
                    }

                    if (_IO._iOUnit.ReadDiBit((int)(AjinIO.IOModuleInfo.eADIAddress.ADI2))) // ARM Emitting
                    {
                        Alarm.AlarmManager.Alarm(AlarmCode.ALARM_DEVICE_IO_LASER_EMO);
                    }

                    if (_IO._iOUnit.ReadDiBit((int)(AjinIO.IOModuleInfo.eADIAddress.ADI5))) // Diode Emitting
                    {
                        Alarm.AlarmManager.Alarm(AlarmCode.ALARM_DEVICE_IO_LASER_WARNING);
                    }

                    // Either input reading false is enough: both ADI28 and ADI29 must read true to
                    // avoid the error alarm.
                    if (!_IO._iOUnit.ReadDiBit((int)(AjinIO.IOModuleInfo.eADIAddress.ADI28)) ||
                        !_IO._iOUnit.ReadDiBit((int)(AjinIO.IOModuleInfo.eADIAddress.ADI29))) // Safety Fault
                    {
                        Alarm.AlarmManager.Alarm(AlarmCode.ALARM_DEVICE_IO_LASER_ERROR);
                    }
                }
            }

            return SequenceAction.Ok();
        }

        private static SequenceActionResult CheckAlarmLBAD(SequenceContext context, string id, SequenceActionResult param)
        {
            if (_LBAD == null || !_SequenceSetting.LbadActivated)
                return SequenceAction.Ok();

            if (_LBAD.IsSimul)
                return SequenceAction.Ok();

            if (!_LBAD.IsActivated)
            {
                Alarm.AlarmManager.Alarm(AlarmCode.ALARM_DEVICE_LBAD_DEACTIVATED);
                return SequenceAction.Ok();
            }

            // Connection and IO are only checked while GetReadybyAuto returns true; otherwise an
            // active LBAD passes with no further reads.
            if (_LBAD.GetReadybyAuto())
            {
                if (!_LBAD.GetConnected())
                {
                    Alarm.AlarmManager.Alarm(AlarmCode.ALARM_DEVICE_LBAD_DISCONNECT);
                }

                if (_SequenceSetting.LbadActivatedWithIO)
                {
                    if (CheckDeviceIO())
                    {
                        // ADI8 reading false raises the LBAD IO error.
                        if (!_IO._iOUnit.ReadDiBit(
                                (int)(AjinIO.IOModuleInfo.eADIAddress.ADI8))) // Lamp Check : ON -> 0 : Init, 1 : 정상
                        {
                            Alarm.AlarmManager.Alarm(AlarmCode.ALARM_DEVICE_IO_LBAD_ERROR);
                        }
                    }
                }
            }

            return SequenceAction.Ok();
        }

        private static SequenceActionResult CheckAlarmOCT(SequenceContext context, string id, SequenceActionResult param)
        {
            if (_OCT == null || !_SequenceSetting.OctActivated)
                return SequenceAction.Ok();

            if (_OCT.IsSimul)
                return SequenceAction.Ok();

            if (!_OCT.IsActivated)
            {
                Alarm.AlarmManager.Alarm(AlarmCode.ALARM_DEVICE_OCT_DEACTIVATED);
                return SequenceAction.Ok();
            }

            // As with the laser, a lost connection raises its alarm without returning, so the IO
            // input is still checked.
            if (!_OCT.GetConnected())
            {
                Alarm.AlarmManager.Alarm(AlarmCode.ALARM_DEVICE_OCT_DISCONNECT);
            }

            if (_SequenceSetting.OctActivatedWithIO)
            {
                if (CheckDeviceIO())
                {
                    // ADI27 must read true; false raises the OCT IO error.
                    if (!_IO._iOUnit.ReadDiBit((int)(AjinIO.IOModuleInfo.eADIAddress.ADI27)))
                    {
                        Alarm.AlarmManager.Alarm(AlarmCode.ALARM_DEVICE_IO_OCT_ERROR);
                    }
                }
            }

            return SequenceAction.Ok();
        }

        private static SequenceActionResult CheckAlarmChiller(SequenceContext context, string id, SequenceActionResult param)
        {
            if (_Chiller == null || !_SequenceSetting.ChillerActivated)
                return SequenceAction.Ok();

            if (_Chiller.IsSimul)
                return SequenceAction.Ok();

            if (!_Chiller.IsActivated)
            {
                Alarm.AlarmManager.Alarm(AlarmCode.ALARM_DEVICE_CHILLER_DEACTIVATED);
                return SequenceAction.Ok();
            }

            if (!_Chiller.GetConnected())
            {
                Alarm.AlarmManager.Alarm(AlarmCode.ALARM_DEVICE_CHILLER_DISCONNECT);
            }

            // The chiller error alarm fires whenever GetChillerRunningFlag returns true, in
            // addition to any disconnect alarm above.
            if (_Chiller.GetChillerRunningFlag())
            {
                Alarm.AlarmManager.Alarm(AlarmCode.ALARM_DEVICE_CHILLER_ERROR);
            }

            if (_SequenceSetting.ChillerActivatedWithIO)
            {
                if (CheckDeviceIO())
                {
                }
            }

            return SequenceAction.Ok();
        }

        private static SequenceActionResult CheckAlarmLeakSensor(SequenceContext context, string id, SequenceActionResult param)
        {
            // Unlike the other checks, this one depends on no device field or Activated flag, only
            // on LeakSensorActivatedWithIO and the IO board.
            if (_SequenceSetting.LeakSensorActivatedWithIO)
            {
                if (CheckDeviceIO())
                {
                    // ADI30 and ADI31 are read separately, so both leak alarms can fire in the
                    // same pass.
                    if (_IO._iOUnit.ReadDiBit((int)(AjinIO.IOModuleInfo.eADIAddress.ADI30)))
                    {
                        Alarm.AlarmManager.Alarm(AlarmCode.ALARM_DEVICE_IO_LEAK_SENSOR_DETECT_SCANNER);
                    }

                    if (_IO._iOUnit.ReadDiBit((int)(AjinIO.IOModuleInfo.eADIAddress.ADI31)))
                    {
                        Alarm.AlarmManager.Alarm(AlarmCode.ALARM_DEVICE_IO_LEAK_SENSOR_DETECT_CHILLER);
                    }
                }
            }

            return SequenceAction.Ok();
        }

        /// <summary>
        /// Gate for every IO bit read. The null test in the first if keeps IsSimul from being read
        /// on a null _IO, and a simulated board returns false with no alarm. Because each IO-based
        /// check calls it, a missing board raises ALARM_DEVICE_IO_IS_NULL once per enabled IO check
        /// on every pass.
        /// </summary>
        private static bool CheckDeviceIO()
        {
            if (_IO != null && _IO.IsSimul)
            {
                return false;
            }
            if (_IO == null)
            {
                Alarm.AlarmManager.Alarm(AlarmCode.ALARM_DEVICE_IO_IS_NULL);
                return false;
            }

            if (!_IO.IsActivated)
            {
                Alarm.AlarmManager.Alarm(AlarmCode.ALARM_DEVICE_IO_DEACTIVATED);
                return false;
            }

            return true;
        }
        #endregion

        #region OnForceError
        private static void OnForceError(SequenceContext arg1, string arg2)
        {
        }
        #endregion

        #region OnStopped
        /// <summary>
        /// Registered in Builder but does nothing, so the static device fields keep their values
        /// after a stop until the next StartNode.
        /// </summary>
        private static void OnStopped(SequenceContext obj)
        {
        }
        #endregion
        #endregion
    }
}
