/*
 * Checks that the common equipment setup, bound to a fresh environment on its own temporary
 * folder, registers and persists its settings, drives the static alarm manager and status, and
 * supplies its status bar, shortcut and shutdown hooks. NewHost sets the environment on the setup
 * and then calls RegisterSettings. Calling NewHost again on the same folder stands for a restart
 * and reads back what Save wrote. AlarmManager and Status are static, so each test binds them to
 * its own environment with Init before calling them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Aurora;
using Aurora.Api;
using Aurora.Framework.Alarm;
using Aurora.View;
using VisionCommon;
using WeldingCommon.Alarm;
using WeldingCommon.Data;
using WeldingCommon.Data.History;
using WeldingCommon.Data.Services.History;
using WeldingCommon.Settings;
using Xunit;

namespace WeldingCommon.Tests
{
    /// <summary>
    /// The setup's settings and hooks, the alarms and the status on the host stand-in's environment.
    /// </summary>
    public class CoreSetupTests
    {
        /// <summary>
        /// Adds nothing of its own, so each hook these tests call is the base setup's behaviour.
        /// </summary>
        private class MachineSetup : CommonEquipmentSetup
        {
        }

        /// <summary>
        /// A device with no behaviour of its own, so the activation and deactivation checked in the
        /// shutdown test come from the base Device.
        /// </summary>
        private class SimpleDevice : Device
        {
            public SimpleDevice(string id) : base(id, true) { }
        }

        /// <summary>
        /// A GUID in "N" format gives each call a folder of its own, so no test reads another's
        /// saved settings.
        /// </summary>
        private static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "wc-setup-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// RegisterSettings fills env.SettingEntry through the registrar. When the folder already
        /// holds saved files, the entries come back with the saved values.
        /// </summary>
        private static (AuroraEnvironment Env, MachineSetup Setup) NewHost(string dir)
        {
            var env = new AuroraEnvironment(dir);
            var setup = new MachineSetup { AuroraEnv = env };
            setup.RegisterSettings(env.Settings.Registrar);
            return (env, setup);
        }

        [Fact]
        public void RegisterSettings_EachSettingReadBackAndSurvivesSaveAndReload()
        {
            string dir = NewDir();
            var (env, _) = NewHost(dir);

            // Each common setting id resolves to its own setting type once RegisterSettings has
            // run.
            Assert.IsType<SystemParameter>(env.SettingEntry[CommonSettingIds.SystemParameter]);
            Assert.IsType<LaserPowerCalParam>(env.SettingEntry[CommonSettingIds.LaserPowerCalParam]);
            Assert.IsType<SequenceSetting>(env.SettingEntry[CommonSettingIds.Sequence]);
            Assert.IsType<Views.DoorInterlock.DoorInterlockSetting>(env.SettingEntry[CommonSettingIds.DoorInterlock]);
            Assert.IsType<SettingRmsDataList>(env.SettingEntry[CommonSettingIds.RmsDatas]);
            Assert.IsType<SettingUploadDataList>(env.SettingEntry[CommonSettingIds.UploadDatas]);

            // Edits to the entry stay in memory until Save is called; "test" is passed as the
            // sender.
            var sys = (SystemParameter)env.SettingEntry[CommonSettingIds.SystemParameter];
            sys.CameraPixelSize = 5.5;
            sys.ScoutField = new TELVINIXSizeF(40, 30);
            env.SettingEntry.Save(CommonSettingIds.SystemParameter, sys, "test");
            var upload = (SettingUploadDataList)env.SettingEntry[CommonSettingIds.UploadDatas];
            upload.PlcUploadList[2].Address = 1234;
            upload.PlcUploadList[2].PlacePoint = 2;
            upload.PlcUploadList[2].DataName = "Power";
            env.SettingEntry.Save(CommonSettingIds.UploadDatas, upload, "test");

            // A second environment on the same folder reads the saved files. NotSame shows that
            // the value was loaded anew and is not the object edited above.
            var (reloaded, _) = NewHost(dir);
            var sys2 = (SystemParameter)reloaded.SettingEntry[CommonSettingIds.SystemParameter];
            Assert.NotSame(sys, sys2);
            Assert.Equal(5.5, sys2.CameraPixelSize);
            Assert.Equal(30f, sys2.ScoutField.Height);
            var item = ((SettingUploadDataList)reloaded.SettingEntry[CommonSettingIds.UploadDatas]).PlcUploadList[2];
            // Address, place point and name of entry 2 all survive the round trip.
            Assert.Equal((1234, 2, "Power"), (item.Address, item.PlacePoint, item.DataName));
            // The list still has 30 entries after the reload, so saving one changed entry neither
            // grows nor shrinks it.
            Assert.Equal(30, ((SettingUploadDataList)reloaded.SettingEntry[CommonSettingIds.UploadDatas]).PlcUploadList.Length);
        }

        [Fact]
        public void AlarmManager_RaisesOnceLevelsFromTableAndClears()
        {
            string dir = NewDir();
            // Each row is code, level, text: the PLC disconnect code is Fatal and 200002 is Minor.
            // The table is written before the host and the alarm manager are created.
            File.WriteAllLines(Path.Combine(dir, "AlarmDescriptions.csv"), new[] { $"{AlarmCode.ALARM_DEVICE_PLC_DISCONNECT},Fatal,PLC disconnected", "200002,Minor,Variables" });
            var (env, _) = NewHost(dir);
            AlarmManager.Init(env);

            // Alarm returns true when the code is raised and false when the code is already
            // active.
            Assert.True(AlarmManager.Alarm(AlarmCode.ALARM_DEVICE_PLC_DISCONNECT));
            Assert.False(AlarmManager.Alarm(AlarmCode.ALARM_DEVICE_PLC_DISCONNECT));
            Assert.True(AlarmManager.IsOccuredAlarm(AlarmCode.ALARM_DEVICE_PLC_DISCONNECT));
            // 200002 has not been raised yet, so no low alarm exists until the next line.
            Assert.False(AlarmManager.IsOccuredAlarm(200002));
            Assert.False(AlarmManager.HasAlarmLevelLow());
            // isLog false still raises the alarm.
            Assert.True(AlarmManager.Alarm(200002, isLog: false));

            // Fatal counts as high and not low; Minor counts as low and not high.
            Assert.Equal((true, false), (AlarmManager.IsAlarmLevelHigh(AlarmCode.ALARM_DEVICE_PLC_DISCONNECT), AlarmManager.IsAlarmLevelLow(AlarmCode.ALARM_DEVICE_PLC_DISCONNECT)));
            Assert.Equal((false, true), (AlarmManager.IsAlarmLevelHigh(200002), AlarmManager.IsAlarmLevelLow(200002)));
            Assert.True(AlarmManager.HasAlarmLevelLow());
            Assert.False(AlarmManager.HasAlarmLevelHigh()); // simulation never reports a high alarm
            Assert.False(AlarmManager.IsPlcEmoAlarm());     // no PLC registered

            // What the reset-all request's handler calls on the UI thread.
            AlarmManager.Init(env);
            // Clearing on the service also clears what the manager reports, as the next two
            // asserts show.
            env.AlarmService.ClearAllAlarm();
            Assert.False(AlarmManager.IsOccuredAlarm(AlarmCode.ALARM_DEVICE_PLC_DISCONNECT));
            Assert.False(AlarmManager.HasAlarmLevelLow());
            // Once cleared, the same code can be raised again and Alarm returns true.
            Assert.True(AlarmManager.Alarm(AlarmCode.ALARM_DEVICE_PLC_DISCONNECT, isLog: false));
            // No alarm is left raised on this environment when the test ends.
            env.AlarmService.ClearAllAlarm();
        }

        [Fact]
        public void Status_PublishesStatusAndPositionAndWeldingDataTakesTheUploadList()
        {
            var (env, setup) = NewHost(NewDir());
            var upload = (SettingUploadDataList)env.SettingEntry[CommonSettingIds.UploadDatas];
            // Entry 0 is set before Status.Init, so the welding data read at the end must carry
            // it.
            upload.PlcUploadList[0].DataName = "TactTime";
            upload.PlcUploadList[0].Value = 12.5;
            Status.Init(env);
            var received = new List<EventMessage>();
            // Both events are subscribed before any change, so received holds every message
            // published.
            env.EventObservable.AsObservable(CommonEventIds.EVENT_EQUIPMENT_STATUS_CHANGE).Subscribe(received.Add);
            env.EventObservable.AsObservable(EquipEvent.WORKING_POS_UPDATED).Subscribe(received.Add);

            Status.SetStatus(eEqpStatus.Auto);
            // Setting the same status again publishes nothing. received ends up holding two
            // messages: Auto, then the position update, whose Param is null.
            Status.SetStatus(eEqpStatus.Auto);
            Status.SetWorkingPosition(eWorkingPosition.LOADING_CELL);

            Assert.Equal(eEqpStatus.Auto, Status.EquipmentStatus);
            Assert.Equal(eWorkingPosition.LOADING_CELL, Status.GetWorkingPosition());
            Assert.Equal(new object[] { eEqpStatus.Auto, null }, received.Select(m => m.Param).ToArray());

            // The processing welding data carries one upload entry for each of the 30 setting
            // entries.
            WeldingData data = Status.GetProcessingWeldingData();
            Assert.Equal(30, data.UploadProcessDatas.Count);
            Assert.Equal("TactTime", data.UploadProcessDatas[0].DataName);
            // Names match but the objects differ, so a change to the welding data does not reach
            // the setting.
            Assert.NotSame(upload.PlcUploadList[0], data.UploadProcessDatas[0]);
        }

        [Fact]
        public void PLCReportData_ScalesByPlacePointBothWays()
        {
            // PlacePoint 2 means two decimal places: 12.34 times 10^2 gives the raw 1234.
            var item = new PLCReportData("Power") { PlacePoint = 2, Value = 12.34, IsUpdate = true };
            Assert.Equal(1234, item.getValue());

            item.Value = 1235;
            // Going the other way, the raw 1235 divided by 100 gives 12.35, and 12 when read as an
            // int.
            Assert.Equal(12.35m, item.readValue<decimal>());
            Assert.Equal(12, item.readValue<int>());
            item.IsUpdate = false;
            // With IsUpdate false, readValue returns the default it was given.
            Assert.Equal(-1, item.readValue(-1));
        }

        [Fact]
        public void SetupHooks_StatusBarShortcutsAndShutDown()
        {
            var (env, setup) = NewHost(NewDir());
            var builder = new MainStatusBuilder();
            // The builder gets the two languages and the six device names, in the order shown.
            setup.BuildMainStatusView(builder);
            Assert.Equal(new[] { "en-US", "ko-KR" }, builder.Languages);
            Assert.Equal(new[] { "Scanner", "Laser", "IO_Board", "PLC", "Light", "SmcChiller" }, builder.DeviceActiveStatus);

            setup.RegisterShortcuts(env.Registrations.ShortcutRegister);
            // Shortcuts keep their registration order: Alt+S, then Alt+C.
            Assert.Equal(new[] { ("Start Main", ModifierKeys.Alt, Key.S), ("Screen Capture", ModifierKeys.Alt, Key.C) },
                env.Registrations.Shortcuts.Select(s => (s.Name, s.Modifiers, s.Key)).ToArray());

            // Register returns the registry, so the calls chain. Each device has no config.
            env.Devices.Register("A", () => new SimpleDevice("A"), null).Register("B", () => new SimpleDevice("B"), null);
            var deactivated = new List<object>();
            env.EventObservable.AsObservable("AURORA_SYS_DEVICE_DEACTIVATED").Subscribe(m => deactivated.Add(m.Param));
            // Wait blocks until every registered device has been activated.
            setup.ActivateDevices().Wait();
            Assert.True(env.DeviceManager.GetDevices().All(d => d.IsActivated));

            Assert.True(setup.CanShutDown());
            setup.OnShutDown();
            Assert.True(env.DeviceManager.GetDevices().All(d => !d.IsActivated));
            // Shutdown deactivates every device and publishes one deactivation event per device,
            // with its id as Param, in registration order.
            Assert.Equal(new object[] { "A", "B" }, deactivated.ToArray());
        }
    }
}
