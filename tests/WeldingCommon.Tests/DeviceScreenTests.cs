/*
 * The view models of the LBAD device, information panel, device test, sequence test, recipe change
 * history and single-axis screens are exercised by executing their commands against simulated
 * devices in a per-test AuroraEnvironment. Screens that poll do so on dispatcher timers, so the
 * tests run the test thread's dispatcher through Pump for a fixed time before checking. The
 * constructor gives each test a fresh temp folder and environment and empties the shared message
 * log. Tests that need the whole machine setup build a HostStart instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Aurora;
using Aurora.Api;
using Aurora.View;
using AuroraIO;
using AuroraLaserScanner;
using AuroraLBAD;
using AuroraMotionBoard.Ajin;
using VisionCommon;
using WeldingCommon.Alarm;
using WeldingCommon.Sequences;
using WeldingCommon.Settings;
using WeldingCommon.Utils;
using WeldingCommon.Views;
using WeldingCommon.Views.Recipes.History;
using Xunit;

namespace WeldingCommon.Tests
{
    /// <summary>
    /// The view-model rules of the device, test, recipe-history, information-panel and single-axis screens, driven
    /// through their commands (and their poll timers, pumped on the test's dispatcher) on the host and device stand-ins.
    /// </summary>
    public class DeviceScreenTests : IDisposable
    {
        private readonly string _Dir;
        private readonly AuroraEnvironment _Env;

        public DeviceScreenTests()
        {
            _Dir = Path.Combine(Path.GetTempPath(), "DeviceScreenTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_Dir);
            _Env = new AuroraEnvironment(_Dir);
            // The message log is process-wide and filled from other threads, so it is cleared
            // under its own lock.
            lock (MessageUtil.Shown) MessageUtil.Shown.Clear();
            MessageUtil.Answer = true;
        }

        public void Dispose()
        {
            // Only IOException is swallowed, so a file still open in the folder cannot fail the
            // test during cleanup.
            try { Directory.Delete(_Dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// The device is registered under id, activated and returned cast to the caller's type; the
        /// cast throws if the factory built a different type.
        /// </summary>
        private T Add<T>(string id, Func<T> device, IDeviceConfig config) where T : Device
        {
            _Env.Devices.Register(id, device, config);
            _Env.Devices[id].Activate();
            return (T)_Env.Devices[id];
        }

        /// <summary>Runs the test thread's dispatcher (the screens' poll timers) for ms milliseconds.</summary>
        private static void Pump(int ms)
        {
            // PushFrame blocks until the timer's tick clears Continue, running the screens' timers
            // queued on this dispatcher meanwhile; the timer stops itself, so it fires once.
            var frame = new DispatcherFrame();
            var stop = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(ms) };
            stop.Tick += (s, e) => { stop.Stop(); frame.Continue = false; };
            stop.Start();
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Only the cell, the result flag and the channel-2 average vary between results; the
        /// recipe is fixed at 3 and the other statistics are zero arrays of length four.
        /// </summary>
        private static LBAD_PILOT.stReceiveData Result(string cell, short flag, double avrCh2) => new LBAD_PILOT.stReceiveData
        {
            LotID = "LOT", CellID = cell, nRecipeID = 3, nResultFlag = flag, dCircularity = 0.9,
            arrAverage = new[] { 1.0, avrCh2, 3.0, 4.0 }, arrMin = new double[4], arrMax = new double[4], arrStdev = new double[4],
        };

        [Fact]
        public void LBAD_ConnectSendPollDetailClearAndStream()
        {
            var io = Add(CommonDeviceIds.IODevice, () => new IODevice(_Env, CommonDeviceIds.IODevice, true),
                new IOConfig { DIIds = { "DOOR", "LBAD_READY" }, DOIds = { "LAMP", "LBAD_TRIGGER" } });
            var lbad = Add(CommonDeviceIds.LBAD, () => new LBAD(CommonDeviceIds.LBAD, false), new LBADConfig());
            var vm = new UCLBADDeviceViewModel(_Env, CommonDeviceIds.LBAD, CommonDeviceIds.IODevice);

            // The link is dropped first so the Connect command has a connection to make, and its
            // Success notice is then looked up in the shared log.
            lbad.DisConnect();
            vm.CMD_Connect.Execute(null);
            Assert.True(lbad.GetConnected());
            Assert.Contains(Messages.Shown(), m => m.Title == "Success");
            vm.strCellID = "CELL_7";
            vm.CMD_SendData.Execute(null);
            // SendData sends the cell id typed into the screen with a fixed lot, recipe 1 and
            // model 4680.
            Assert.Equal(("TEST_LOT_01", "CELL_7", 1, 4680), (lbad.LotID, lbad.CellID, lbad.RecipeNo, lbad.ModelNo));

            // Shown: only the LBAD points are listed, the poll brings the monitor's results and the inputs in.
            vm.CMD_VisibleChanged.Execute(true);
            // Of the IO device's points only LBAD_READY and output address 1, the second
            // configured output, are listed.
            Assert.Equal(new[] { "LBAD_READY" }, vm.LBADDigitalInputsView.Select(v => v.ID));
            Assert.Equal(new[] { "1" }, vm.LBADDigitalOutputsView.Select(v => v.Address));
            lbad.AddResult(Result("C1", 0, 2.5));
            lbad.AddResult(Result("C2", 3, 6.5));
            lbad.AddResult(Result("C3", 9, 0));
            // Input bit 1 is LBAD_READY, the second configured input, so the poll must show it on.
            io._iOUnit.SetDiBit(1, true);
            Pump(500);
            // Flag 0 shows as OK, while the non-zero flags 3 and 9 both show as NG.
            Assert.Equal(new[] { "OK", "NG", "NG" }, vm.LBAD_ReceivedList.Select(r => r.nResultFlag));
            Assert.True(vm.LBADDigitalInputsView[0].DIStatus);

            // Index 1 is the second result, C2; the detail copies its cell, verdict, the average
            // at array index 1 and the recipe number.
            vm.UpdateLBADResultDetailData(1);
            Assert.Equal(("C2", "NG", 6.5, 3), (vm.strLBAD_CellID, vm.strResult, vm.dAvrCh2, vm.LBAD_RecipeNo));
            // An index of -1 clears the detail fields to empty text and zero instead of throwing.
            vm.UpdateLBADResultDetailData(-1);
            Assert.Equal(("", 0.0), (vm.strLBAD_CellID, vm.dAvrCh2));

            // TestClear empties both the device's stored results and the screen's list.
            vm.CMD_TestClear.Execute(null);
            lbad.GetResultDataList(out List<LBAD_PILOT.stReceiveData> left);
            Assert.Empty(left);
            Assert.Empty(vm.LBAD_ReceivedList);

            // Stream: a subscriber on every topic hears the test publish and adds a row.
            vm.CMD_TestStreamSub.Execute(null);
            vm.CMD_TestStreamPub.Execute(null);
            Assert.Single(vm.LBAD_ReceivedList);
            // Hiding the screen empties its list of inputs.
            vm.CMD_VisibleChanged.Execute(false);
            Assert.Empty(vm.LBADDigitalInputsView);
        }

        [Fact]
        public void InformationPanel_KeyAndDoorFollowInputsAndRefuseDuringEmergency()
        {
            // Output 0 is the maintenance key lock and output 1 the door; inputs 3, 4 and 5 are
            // the emergency stop, key-open and key-release positions as the constants name them.
            const int maintKeyDo = 0, doorDo = 1, emoDi = 3, keyOpenDi = 4, keyReleaseDi = 5;
            var io = Add(CommonDeviceIds.IODevice, () => new IODevice(_Env, CommonDeviceIds.IODevice, true), new IOConfig());
            var vm = new UCInformationPanelViewModel(_Env, CommonDeviceIds.IODevice);

            vm.CMD_MaintKeyLock.Execute(null);
            Assert.True(io._iOUnit.ReadDoBit(maintKeyDo));
            vm.CMD_DoorRelease.Execute(null);
            Assert.False(io._iOUnit.ReadDoBit(doorDo)); // key not in release
            io._iOUnit.SetDiBit(keyReleaseDi, true);
            vm.CMD_DoorRelease.Execute(null);
            Assert.True(io._iOUnit.ReadDoBit(doorDo));
            // With both outputs on, the polled captions offer the locking action for each.
            Pump(700);
            Assert.Equal(("MaintKey Lock", "Door Lock"), (vm.MaintKeyButton, vm.DoorReleaseButton));

            io._iOUnit.SetDiBit(emoDi, true);
            vm.CMD_DoorRelease.Execute(null);
            // During the emergency stop the door command still sets its output at once; only the
            // key output is then dropped by the poll.
            Assert.True(io._iOUnit.ReadDoBit(doorDo));
            Pump(700); // the monitor drops the unlock during the emergency stop, and a click cannot raise it
            Assert.False(io._iOUnit.ReadDoBit(maintKeyDo));
            vm.CMD_MaintKeyLock.Execute(null);
            Assert.False(io._iOUnit.ReadDoBit(maintKeyDo));

            // The emergency is cleared and the door output reset directly, so only the key-open
            // input can bring the door output back on.
            io._iOUnit.SetDiBit(emoDi, false);
            io._iOUnit.WriteDoBit(doorDo, false);
            io._iOUnit.SetDiBit(keyOpenDi, true);
            vm.CMD_DoorRelease.Execute(null);
            Pump(700); // key open: the door output follows it
            Assert.True(io._iOUnit.ReadDoBit(doorDo));
        }

        [Fact]
        public void TestDevice_CommandsReachTheDeviceStandIns()
        {
            // The IO device, LBAD, AJIN board and Z motor are registered but no CAS device, which
            // the enabled flags reflect.
            var io = Add(CommonDeviceIds.IODevice, () => new IODevice(_Env, CommonDeviceIds.IODevice, true), new IOConfig());
            var lbad = Add(CommonDeviceIds.LBAD, () => new LBAD(CommonDeviceIds.LBAD, true), new LBADConfig());
            var board = Add(CommonDeviceIds.AJIN, () => new AJINDevice(CommonDeviceIds.AJIN, true), null);
            Add(CommonDeviceIds.AJINStageMotorZ, () => new AJINMotor(CommonDeviceIds.AJINStageMotorZ, true), new AJINMotorConfig());
            var vm = new UCTestDeviceViewModel(_Env);
            Assert.Equal((true, true, true, false), (vm.IODeviceEnabled, vm.LBADEnabled, vm.AJINDeviceEnabled, vm.CASEnabled));

            // Each test command takes the name of the device method as its parameter; here
            // WriteDoBit leaves output bit 1 on.
            vm.CMD_TestDevice_IODevice.Execute("WriteDoBit");
            Assert.True(io._iOUnit.ReadDoBit(1));
            vm.CMD_TestDevice_LBAD.Execute("DisConnect");
            Assert.False(lbad.GetConnected());
            vm.CMD_TestDevice_LBAD.Execute("Open");
            Assert.True(lbad.GetConnected());
            // The board is moved to 12 on axis 0 first, so the MoveABS command leaving it at 0 is
            // visible.
            board.MoveABS(0, 12, 1, 1, 1);
            vm.CMD_TestDevice_AJINDevice.Execute("MoveABS");
            Assert.Equal(0, board.GetCurrentPosition(0));
        }

        [Fact]
        public void TestSequence_RunsTheSequenceWithItsInitParamAndReportsTheResult()
        {
            // Running a sequence needs the alarm binding, the module status, the system parameter
            // and sequence settings and the machine's sequences, plus a simulated scanner whose
            // marking list is then counted.
            SequenceTests.AlarmBinding.Bind(_Env);
            Status.Init(_Env);
            _Env.Settings.Register(CommonSettingIds.SystemParameter, new SystemParameter { WeldLinesTaskTimeOut = 5 }, null);
            _Env.Settings.Register(CommonSettingIds.Sequence, new SequenceSetting(), null);
            new MachineSequenceManager().Register(_Env, _Env.Sequences.Registrar);
            var scanner = Add("Scanner", () => new Scanner("Scanner", true), new ScannerConfig());
            CommonHelper.SetMainPage(new global::GUI.MainPage());
            var vm = new UCTestSequenceViewModel(_Env);

            vm.CMD_RunSeqMarkGrid.Execute("Run");
            // The flag is cleared just before the notice, so the wait is on the notice.
            Assert.True(SpinWait.SpinUntil(() => Messages.Shown().Any(m => m.Kind == "Success" && m.Text == "Success SeqMarkGrid"), 10000));
            Assert.False(vm.IsSequenceRunning_SeqMarkGrid);
            // 13 x 13 crosses, two strokes each.
            Assert.Equal(13 * 13 * 2, scanner.GetList(eListNo.List2).Count(c => c.Name == "MarkAbs"));
        }

        [Fact]
        public void RecipeChangeHistory_ChangeIsFoundByItsDate()
        {
            var vm = new UCRecipeChangeHistoryViewModel(_Env);
            // A random recipe name keeps this test's rows apart from any history already in the
            // store.
            string recipe = "R" + Guid.NewGuid().ToString("N").Substring(0, 6) + "-ScanParam1";
            _Env.RecipeManager.RchHandler().AppendChangedItem(recipe, new List<string> { "MarkDelay: 10 -> 20", "JumpDelay: 5 -> 6" });

            vm.CMD_VisibleChanged.Execute(true);
            Assert.Equal(new[] { "MarkDelay: 10 -> 20", "JumpDelay: 5 -> 6" }, vm.Histories.Where(h => h.RecipeName == recipe).Select(h => h.ChangedItem));

            // A range that ends yesterday leaves out the change appended today.
            vm.StartDate = DateTime.Today.AddDays(-3);
            vm.EndDate = DateTime.Today.AddDays(-1);
            vm.CMD_Search.Execute(null);
            Assert.DoesNotContain(vm.Histories, h => h.RecipeName == recipe);
        }

        [Fact]
        public void TestSequence_CalibrationRunLooksUpThePatternsOfTheRecipesFov()
        {
            using (var start = new HostStart())
            {
                CommonHelper.SetMainPage(new global::GUI.MainPage());
                var vm = new UCTestSequenceViewModel(start.Env);

                // The run ends on an error, so the wait is on the running flag rather than on a
                // notice.
                vm.CMD_RunSeqScannerCalibration.Execute("Run");
                Assert.True(SpinWait.SpinUntil(() => !vm.IsSequenceRunning_SeqScannerCalibration, 5000));
                // No main pattern is taught for the recipe's FOV, and the sequence takes the second: the run ends there.
                FovInfo fov = VisionRecipeManager.GetFovInfos()[0];
                Assert.Empty(FovPatternAgentManager.GetAgent(fov.ToSubSysInfo()).GetMainPatterns(fov));
                // The exception text becomes the sequence's LastError, so its prefix identifies
                // the index out of range.
                Assert.StartsWith("Index was out of range", start.Env.Sequences.Get(CommonSequenceIds.SeqScannerCalibration).LastError);
            }
        }

        [Fact]
        public void SingleAxis_ServoAlarmAndMotorSelectionOnTheMotionBoard()
        {
            // The using block disposes HostStart even when an assert fails.
            using (var start = new HostStart())
                SingleAxis(start.Env);
        }

        private static void SingleAxis(AuroraEnvironment env)
        {
            // The motor ids come from the device registrations of the machine setup.
            var y1 = (AJINMotor)env.DeviceManager["Welding Y1"];
            var z = (AJINMotor)env.DeviceManager["Welding Z"];
            var status = new UCSingleAxisStatusViewModel(env);

            // The screen starts on Welding Y1, so the first servo toggle turns that motor on.
            status.CMD_ServoOnOff.Execute(null);
            Assert.True(y1.IsServoOn());
            // Two increments from Welding Y1 select Welding Z.
            status.CMD_INCCOMBOMOTORID.Execute(null);
            status.CMD_INCCOMBOMOTORID.Execute(null);
            Assert.Equal("Welding Z", status.SelectedMotorID);
            status.CMD_ServoOnOff.Execute(null);
            Assert.True(z.IsServoOn());
            // The alarm code is set on the motor directly, and the screen's reset clears it.
            z.SetAlarm(7);
            status.CMD_ResetAlarm.Execute(null);
            Assert.False(z.IsAlarm());

            // Two decrements return to Welding Y1, whose servo is still on, so the toggle turns it
            // off.
            status.CMD_DECCOMBOMOTORID.Execute(null);
            status.CMD_DECCOMBOMOTORID.Execute(null);
            status.CMD_ServoOnOff.Execute(null);
            Assert.False(y1.IsServoOn());
        }
    }
}
