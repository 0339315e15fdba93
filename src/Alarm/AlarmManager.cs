/*
 * Provides a static alarm facade over the platform's alarm service. Init creates one instance. Its
 * constructor caches the environment, the alarm service and the PLC device in statics, and
 * subscribes to three reset events. Callers can then raise each code once with logging by level,
 * query current alarms by severity, emergency-stop a fixed set of sequences on Fatal codes, and
 * read the PLC EMO and door bits. Most static members dereference _Instance, and the rest use
 * statics the constructor sets, so Init must run first.
 */
using Aurora;
using Aurora.Api;
using Aurora.Api.Manager;
using Aurora.Framework.Alarm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Threading;
using WeldingCommon.Devices;


namespace WeldingCommon.Alarm
{
    public class AlarmManager
    {
        
        /// <summary>
        /// This is the single instance created by Init, and the static methods route through it. A
        /// null value here means Init has not run yet.
        /// </summary>
        protected static AlarmManager _Instance;
        /// <summary>
        /// The constructor sets this field and _Plc. Each construction therefore overwrites the
        /// environment and PLC that every static member uses.
        /// </summary>
        protected static IAuroraEnvironment _AuroraEnv;
        private static readonly Logger AlarmLog = new Logger("ALARM");

        public readonly IAlarmService _AlarmService;
        private readonly IDeviceManager _DeviceManager;
        /// <summary>
        /// This is null when the device manager has no "PLC" device or that device is not a
        /// PLCController. In that case IsPlcEmoAlarm and IsPlcDoorOpen return false.
        /// </summary>
        private static PLCController _Plc;

        public AlarmManager(IAuroraEnvironment aurora)
        {
            _AuroraEnv = aurora;
            _AlarmService = aurora.AlarmService;
            _DeviceManager = aurora.DeviceManager;
            _Plc = _DeviceManager.GetDevice("PLC") as PLCController;

            // Each subscription maps the event message to its Param and passes it to the handler.
            aurora.EventObservable.AsObservable("SYS_ALARM_RESET_ALL_ALARM")
                .Select(msg => msg.Param)
                .Subscribe(ClearAllAlarm);

            aurora.EventObservable.AsObservable("SYS_ALARM_RESET_ALARM")
                .Select(msg => msg.Param)
                .Subscribe(ClearAlarm);

            // A reset-all request reaches the service's ClearAllAlarm through
            // ClearAllAlarmRequest. The Param is ignored on that path.
            aurora.EventObservable.AsObservable("EventResetAllAlarmsRequest")
                .Select(msg => msg.Param)
                .Subscribe(ClearAllAlarmRequest);
        }
        /// <summary>
        /// Creates the instance only on the first call. Later calls keep the first environment and
        /// ignore their argument.
        /// </summary>
        public static void Init(IAuroraEnvironment aurora)
        {
            if (_Instance == null)
            {
                _Instance = new AlarmManager(aurora);
            }
        }

        private void ClearAlarm(object obj)
        {
        }

        private void ClearAllAlarm(object mAlarmList)
        {
            if (mAlarmList is List<AlarmDescription> alarmList)
            {
            }
        }

        private void ClearAllAlarmRequest(object obj)
        {
            // Queues ClearAllAlarm on the WPF application dispatcher and returns without waiting.
            // Alarms may still be active when this handler returns. Application.Current must
            // exist.
            Application.Current.Dispatcher.InvokeAsync(() => _Instance._AlarmService.ClearAllAlarm());
        }
        /// <summary>
        /// Raises code only if it is not already current, then logs it: Fatal as an error, anything
        /// else as a warning. Returns true when the alarm is newly raised and false when it was
        /// already active. For example, a second call for 210002 neither re-raises nor logs.
        /// useReport is passed straight through to SetAlarm.
        /// </summary>
        public static bool Alarm(int code, bool isLog = true, bool useReport = true)
        {
            if (_Instance._AlarmService.GetCurrentAlarmCodes().Contains(code) == false)
            {
                _Instance._AlarmService.SetAlarm(code, useReport);

                AlarmDescription alarmDescription = _Instance._AlarmService.GetAlarmDescription(code);

                if (isLog)
                {
                    if (alarmDescription.Level == AlarmLevel.Fatal)
                    {
                        AlarmLog.E($"Code : {code} , Description : {alarmDescription.Name}", "Alarm");
                    }
                    else
                    {
                        AlarmLog.W($"Code : {code} , Description : {alarmDescription.Name}", "Alarm");
                    }

                }

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Writes description into the code's descriptor and then raises the code the same way
        /// Alarm does. Unlike Alarm, an active code returns true immediately without changing the
        /// descriptor, so the text of a live alarm is kept.
        /// </summary>
        public static bool ChangeAlarmDescription(int code, string description, bool isLog = true, bool useReport = true)
        {
            if (IsOccuredAlarm(code))
                return true;

            AlarmDescription alarmDescription = _Instance._AlarmService.GetAlarmDescription(code);
            alarmDescription.Description = description;

            if (_Instance._AlarmService.GetCurrentAlarmCodes().Contains(code) == false)
            {
                _Instance._AlarmService.SetAlarm(code, useReport);

                if (isLog)
                {
                    if (alarmDescription.Level == AlarmLevel.Fatal)
                    {
                        // The log line prints Name, so the new Description does not appear in it.
                        AlarmLog.E($"Code : {code} , Description : {alarmDescription.Name}", "ChangeAlarmDescription");
                    }
                    else
                    {
                        AlarmLog.W($"Code : {code} , Description : {alarmDescription.Name}", "ChangeAlarmDescription");
                    }

                }

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Acts only on Fatal codes. For those, each of the eight listed sequences that is
        /// currently running gets an emergency stop. Codes of any other level do nothing.
        /// </summary>
        public static void StopCommonSequenceByAlarm(int code)
        {
            var alarmDescription = _Instance._AlarmService.GetAlarmDescription(code);

            if (alarmDescription.Level == AlarmLevel.Fatal)
            {
                StopSequence("SeqMarkGrid");
                StopSequence("SeqScannerCalibration");
                StopSequence("SeqReceiveCellInfo");
                StopSequence("SeqReportCellResult");
                StopSequence("SeqScoutFlyingVision");
                StopSequence("SeqScoutNormal");
                StopSequence("SeqUploadWeldingList");
                StopSequence("SeqTeachingRun");
            }
        }

        protected static void StopSequence(string sequenceId)
        {
            // Only a sequence whose RunState is Run gets an emergency stop. Sequences in other
            // states are left as they are, and each stop is logged at info level.
            if (_AuroraEnv.SequenceEntry[sequenceId].RunState == SequenceRunState.Run)
            {
                _AuroraEnv.SequenceEntry[sequenceId].EmergencyStop();
                AlarmLog.I($"{_AuroraEnv.SequenceEntry[sequenceId]} EmergencyStop","StopSequence");
            }
        }

        /// <summary>
        /// Returns true if any current alarm is Fatal or has no description. In simulation it
        /// returns false before checking anything. An exception is logged and turned into false.
        /// </summary>
        public static bool HasAlarmLevelHigh()
        {
            try
            {
                if (ApplicationExt.IsSimulation == true)
                    return false;

                List<int> alarmList = _Instance._AlarmService.GetCurrentAlarmCodes();

                if (alarmList.Count > 0)
                {
                    foreach (int item in alarmList)
                    {
                        if (IsAlarmLevelHigh(item))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch(System.Exception ex)
            {
                AlarmLog.E(ex.Message + " Exception Accured", "HasAlarmLevelHigh");
                return false;
            }
        }

        /// <summary>
        /// A code with no description counts as high, so an unknown code blocks like a Fatal one.
        /// For example, a Minor code returns false and a code with no description returns true.
        /// </summary>
        public static bool IsAlarmLevelHigh(int item)
        {
            var alarm = _Instance._AlarmService.GetAlarmDescription(item);

            if (alarm != null)
            {
                if (alarm.Level == AlarmLevel.Fatal)
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the same scan as HasAlarmLevelHigh, but tests for Minor. It has no simulation
        /// shortcut and no exception handling.
        /// </summary>
        public static bool HasAlarmLevelLow()
        {
            List<int> alarmList = _Instance._AlarmService.GetCurrentAlarmCodes();

            if (alarmList.Count > 0)
            {
                foreach (int item in alarmList)
                {
                    if (IsAlarmLevelLow(item))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A missing description counts as low here too. An unknown code therefore makes both
        /// IsAlarmLevelHigh and IsAlarmLevelLow return true.
        /// </summary>
        public static bool IsAlarmLevelLow(int item)
        {
            var alarm = _Instance._AlarmService.GetAlarmDescription(item);

            if (alarm != null)
            {
                if (alarm.Level == AlarmLevel.Minor)
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when code is among the current alarms. FirstOrDefault returns 0 when
        /// nothing matches, so the check needs a nonzero code, and every AlarmCode value is
        /// nonzero.
        /// </summary>
        public static bool IsOccuredAlarm(int code)
        {
            List<int> alarmList = _Instance._AlarmService.GetCurrentAlarmCodes();

            if (alarmList.FirstOrDefault(x => x == code) != 0)
                return true;
            else
                return false;

        }

        /// <summary>
        /// Returns Item2 of the PLC bit read as the EMO state. Returns false when no PLC device was
        /// found.
        /// </summary>
        public static bool IsPlcEmoAlarm()
        {
            if (_Plc == null) return false;

            var result = _Plc.ReadBit(PLCController.eCommonBitInput.PLC_EMO_STATUS);
            return result.Item2;
        }

        /// <summary>
        /// Reads the door interlock bit the same way and returns Item2.
        /// </summary>
        public static bool IsPlcDoorOpen()
        {
            if (_Plc == null) return false;

            var result = _Plc.ReadBit(PLCController.eCommonBitInput.PLC_DOOR_INTERLOCK);
            return result.Item2;
        }

    }
}
