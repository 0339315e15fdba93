using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using Aurora;
using Aurora.Api;
using Aurora.Framework.Alarm;
using AuroraCellTracker;
using AuroraIO;
using AuroraLaser;
using AuroraLaserScanner;
using AuroraLBAD.Services;
using AuroraOCT;
using CoreUnit.Control.UserControl.Canvas;
using CoreUnit.Scanner.UserControl.ScannerCanvas;
using WeldingCommon.Alarm;
using WeldingCommon.Sequences;
using WeldingCommon.Settings;
using Xunit;

// The sequences, AlarmManager and the host's ApplicationExt keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WeldingCommon.Tests
{
    /// <summary>
    /// Runs the module's sequences by the ids CommonSequenceManager registers them under, through the host stand-in's
    /// engine, on device stand-ins, and reads what the stand-ins recorded and what the sequences handed back.
    /// </summary>
    public class SequenceTests : IDisposable
    {
        private readonly string _Dir;
        private readonly AuroraEnvironment _Env;
        /// <summary>
        /// Kept in a field and registered in the constructor, so every test's sequences read this
        /// weld-line timeout.
        /// </summary>
        private readonly SystemParameter _SystemParameter = new SystemParameter { WeldLinesTaskTimeOut = 5 };

        /// <summary>Binds AlarmManager's static instance to a test's environment.</summary>
        internal class AlarmBinding : AlarmManager
        {
            /// <summary>
            /// Never built. The subclass exists only so Bind can write the protected static
            /// instance.
            /// </summary>
            private AlarmBinding() : base(null) { }

            /// <summary>
            /// Replaces the process-wide manager with one on the given environment, so alarms
            /// raised by the sequences land in this test's environment.
            /// </summary>
            public static void Bind(IAuroraEnvironment env) => _Instance = new AlarmManager(env);
        }

        public SequenceTests()
        {
            _Dir = Path.Combine(Path.GetTempPath(), "SequenceTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_Dir);
            _Env = new AuroraEnvironment(_Dir);
            // The alarm manager and Status are bound before anything registered on the environment
            // can run.
            AlarmBinding.Bind(_Env);
            Status.Init(_Env);
            _Env.Settings.Register(CommonSettingIds.SystemParameter, _SystemParameter, null);
            _Env.Settings.Register(CommonSettingIds.Sequence, new SequenceSetting(), null);
            _Env.Settings.Register(CommonSettingIds.UploadDatas, new SettingUploadDataList(), null);
            // Sequences are registered last, once the settings are registered.
            new MachineSequenceManager().Register(_Env, _Env.Sequences.Registrar);
        }

        public void Dispose()
        {
            // Only the folder is removed. The static bindings stay until the next test's
            // constructor replaces them, which is why the assembly runs tests one at a time.
            try { Directory.Delete(_Dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// The factory returns the given instance, so the test keeps a handle on the same object
        /// the environment activates and the sequences drive.
        /// </summary>
        private T AddDevice<T>(string id, T device, IDeviceConfig config, bool activate = true) where T : Device
        {
            _Env.Devices.Register(id, () => device, config);
            if (activate)
                _Env.Devices[id].Activate();
            return device;
        }

        private Scanner AddScanner() => AddDevice("Scanner", new Scanner("Scanner", true), new ScannerConfig());

        /// <summary>
        /// Blocks until the sequence ends. A null result means the run ended without a result, as
        /// the not-ready and alarm tests show.
        /// </summary>
        private SequenceActionResult Run(string id, object initParam) => _Env.Sequences.Get(id).Run(initParam);

        private static List<string> Names(IEnumerable<ScannerCommand> commands) => commands.Select(c => c.Name).ToList();

        /// <summary>
        /// The first two arguments of a move are its x and y.
        /// </summary>
        private static (double X, double Y) XY(ScannerCommand c) => (Convert.ToDouble(c.Args[0]), Convert.ToDouble(c.Args[1]));

        /// <summary>Laser (TruFiber P), its power calibration (0/500/1000 W give 0/5/10 V on both beams) and weld parameter 1.</summary>
        private void AddLaserAndPower()
        {
            string csv = Path.Combine(_Dir, "cal.csv");
            // The same table serves both beams: 500 W maps to 5 V and 1000 W to 10 V.
            File.WriteAllText(csv, "Index,DesiredPower,CalibratedPower,MeasuredVoltage\n0,0,0,0\n50,500,500,5\n100,1000,1000,10\n");
            _Env.Settings.Register(CommonSettingIds.LaserPowerCalParam, new LaserPowerCalParam { PowerCalibrationCenterBeamCSVFile = csv, PowerCalibrationRingBeamCSVFile = csv }, null);
            AddDevice("Laser", new Laser("Laser", true), new LaserConfig { TruFiberType = eTruFiberType.TRUFIBERTYPE_P });
            // The draw objects below use parameter 1, whose two beam powers and speeds the upload
            // test checks.
            ScannerCanvasUserCtrl.ScannerParams[1] = new ScannerParam { LaserPower1 = 250, LaserPower2 = 500, MarkSpeed = 300, JumpSpeed = 1000, SpotShotTime = 7 };
        }

        /// <summary>
        /// A line from (1,1) to (5,1), a quarter arc of radius 2 about the origin starting at 0
        /// degrees, and a dot at (-3,4), all on scanner parameter 1.
        /// </summary>
        private static List<IDrawObject> LineArcDot() => new List<IDrawObject>
        {
            new Line(new UnitPoint(1, 1), new UnitPoint(5, 1), 0.1f, System.Drawing.Color.Red) { ScannerParamNo = 1, ScannerParamID = 2 },
            new Arc { Center = new UnitPoint(0, 0), Radius = 2, StartAngle = 0, SweepAngle = 90, ScannerParamNo = 1 },
            new Dot { P1 = new UnitPoint(-3, 4), ScannerParamNo = 1 },
        };

        [Fact]
        public void MarkGrid_MarksACrossOnEachGridPointAndExecutesTheList()
        {
            Scanner scanner = AddScanner();

            // Three columns by two rows at 10 mm spacing, with a cross 2 long at each point.
            var result = Run(CommonSequenceIds.SeqMarkGrid, new SeqMarkGrid_InitParam
            {
                ColumnCount = 3, RowCount = 2, UnitLength = 10, MarkPower = 20, MarkSpeed = 100, MarkLength = 2,
            });

            Assert.True(((SeqMarkGrid_OutParam)result.Param).Success);
            Assert.Equal(eListNo.List2, scanner.ExecutedList);
            List<ScannerCommand> list = scanner.GetList(eListNo.List2);
            List<ScannerCommand> moves = list.Where(c => c.Name == "JumpAbs" || c.Name == "MarkAbs").ToList();
            // Each of the 6 points gives two strokes of a jump and a mark, which is 24 moves.
            Assert.Equal(6 * 4, moves.Count);
            var points = new List<(double, double)>();
            for (int i = 0; i < moves.Count; i += 4)
            {
                Assert.Equal(new[] { "JumpAbs", "MarkAbs", "JumpAbs", "MarkAbs" }, Names(moves.Skip(i).Take(4)));
                (double x0, double y0) = XY(moves[i]);
                (double x1, double y1) = XY(moves[i + 1]);
                // A horizontal stroke is 2 long at a constant y, so its middle, x0 + 1, is the
                // grid point.
                Assert.Equal(2, x1 - x0, 6);
                Assert.Equal(y0, y1, 6);
                points.Add((x0 + 1, y0));
            }
            // The grid is centred on the origin: columns at -10, 0, 10 and rows at -5, 5, listed
            // column by column.
            Assert.Equal(new[] { (-10.0, -5.0), (-10.0, 5.0), (0.0, -5.0), (0.0, 5.0), (10.0, -5.0), (10.0, 5.0) }, points);
            // A WriteDA carrying the mark power of 20 is in the list.
            Assert.Contains(list, c => c.Name == "WriteDA" && Convert.ToSingle(c.Args[1]) == 20f);
            // Complete puts back table 1 and zero output.
            Assert.Equal(1, scanner.CorrectionTable);
        }
        [Fact]
        public void UploadWeldingList_TurnsLineArcAndDotIntoListCommandsWithCalibratedPower()
        {
            Scanner scanner = AddScanner();
            AddLaserAndPower();

            var result = Run(CommonSequenceIds.SeqUploadWeldingList, new SeqUploadWeldingList_InitParam
            {
                IncludeListStartEnd = true, SelectedDrawObjectList = LineArcDot(), WeldingScannerListNo = eListNo.USER_LIST_1,
            });

            var outParam = (SeqUploadWeldingList_OutParam)result.Param;
            Assert.True(outParam.Success);
            // 750 here matches 250 + 500, the two beam powers of parameter 1, and the velocity
            // matches its mark speed of 300.
            Assert.Equal(750, outParam.SettingPower);
            Assert.Equal(300, outParam.SettingVelocity);
            List<ScannerCommand> list = scanner.GetList(eListNo.USER_LIST_1);
            // 250 W and 500 W are 2.5 V and 5 V on the calibration, written as 25 and 50.
            Assert.Contains(list, c => c.Name == "WriteDA" && Convert.ToUInt32(c.Args[0]) == 1 && Convert.ToSingle(c.Args[1]) == 25f);
            Assert.Contains(list, c => c.Name == "WriteDA" && Convert.ToUInt32(c.Args[0]) == 2 && Convert.ToSingle(c.Args[1]) == 50f);
            List<ScannerCommand> moves = list.Where(c => new[] { "JumpAbs", "MarkAbs", "ArcAbs", "LaserOnList" }.Contains(c.Name)).ToList();
            // Each object starts with a jump: the line marks to its end, the arc draws from its
            // start, and the dot fires in place.
            Assert.Equal(new[] { "JumpAbs", "MarkAbs", "JumpAbs", "ArcAbs", "JumpAbs", "LaserOnList" }, Names(moves));
            Assert.Equal((1.0, 1.0), XY(moves[0]));
            Assert.Equal((5.0, 1.0), XY(moves[1]));
            // The arc's start, the centre plus radius 2 at 0 degrees, is computed, so it is
            // compared within a tolerance.
            Assert.Equal((2.0, 0.0), XY(moves[2]), new ToleranceComparer());
            Assert.Equal(90.0, Convert.ToDouble(moves[3].Args[2]), 3);
            Assert.Equal((-3.0, 4.0), XY(moves[4]));
            // The dot's laser-on time is parameter 1's spot shot time of 7.
            Assert.Equal(7.0, Convert.ToDouble(moves[5].Args[0]));
            // The list ends with zero output.
            Assert.Equal(0f, Convert.ToSingle(list.Last(c => c.Name == "WriteDA").Args[1]));
        }

        [Fact]
        public void UploadWeldingList_AimsTheSnowManWobbleAtItsTiltAndRampsOnlyArcsLongerThanTheirRamps()
        {
            Scanner scanner = AddScanner();
            AddLaserAndPower();
            // Parameter 2, used by the line, turns on wobble and SnowMan with a tilt of 0.
            // Parameter 3, used by the arc, ramps 2 at start and 2 at end at a 0.5 interval.
            ScannerCanvasUserCtrl.ScannerParams[2] = new ScannerParam { LaserPower1 = 250, LaserPower2 = 500, MarkSpeed = 300, WobbelEnable = true, SnowManEnable = true, TiltingAngle = 0 };
            ScannerCanvasUserCtrl.ScannerParams[3] = new ScannerParam { LaserPower1 = 250, LaserPower2 = 500, MarkSpeed = 300, ArcRampingInterval = 0.5, RampingStartDist = 2, RampingEndDist = 2 };
            var objects = new List<IDrawObject>
            {
                new Line(new UnitPoint(1, 1), new UnitPoint(5, 1), 0.1f, System.Drawing.Color.Red) { ScannerParamNo = 2 },
                new SnowMan { P1 = new UnitPoint(0, 0), P2 = new UnitPoint(0, 4), TiltingAngle = 90, ScannerParamNo = 1 },
                // A quarter circle of radius 2 is 3.14 long, shorter than its 4 of ramps.
                new Arc { Center = new UnitPoint(0, 0), Radius = 2, StartAngle = 0, SweepAngle = 90, ScannerParamNo = 3 },
            };

            var result = Run(CommonSequenceIds.SeqUploadWeldingList, new SeqUploadWeldingList_InitParam
            {
                IncludeListStartEnd = true, SelectedDrawObjectList = objects, WeldingScannerListNo = eListNo.USER_LIST_1,
            });

            Assert.True(((SeqUploadWeldingList_OutParam)result.Param).Success);
            List<ScannerCommand> list = scanner.GetList(eListNo.USER_LIST_1);
            // A tilt of 0 on the line's parameter aims at (0, -100); the SnowMan's 90 degrees at (0, 100).
            Assert.Equal(new[] { (0.0, -100.0), (0.0, 100.0) }, list.Where(c => c.Name == "SetWobbelDirection").Select(XY).Take(2));
            List<ScannerCommand> arcs = list.Where(c => c.Name == "ArcAbs").ToList();
            // A single ArcAbs with the full 90 degree sweep shows the short arc was written
            // without ramping.
            Assert.Single(arcs);
            Assert.Equal(90.0, Convert.ToDouble(arcs[0].Args[2]), 3);
        }

        private class ToleranceComparer : IEqualityComparer<(double X, double Y)>
        {
            /// <summary>
            /// Each axis may differ by less than 1e-4.
            /// </summary>
            public bool Equals((double X, double Y) a, (double X, double Y) b) => Math.Abs(a.X - b.X) < 1e-4 && Math.Abs(a.Y - b.Y) < 1e-4;
            /// <summary>
            /// Every pair hashes to 0, so equality always falls through to Equals.
            /// </summary>
            public int GetHashCode((double X, double Y) p) => 0;
        }

        [Fact]
        public void TeachingRun_UploadsThroughItsSubsequenceSwitchesTheGasExecutesAndReturnsHome()
        {
            Scanner scanner = AddScanner();
            AddLaserAndPower();
            IODevice io = AddDevice("IO_Board", new IODevice(_Env, "IO_Board", true), new IOConfig());
            // The teaching canvas holds the line, arc and dot. SetMainPage makes the page
            // reachable from the sequence.
            var page = new global::GUI.MainPage();
            page.ScannerCanvasCtrlTeaching.Model.ActiveLayer.Objects = LineArcDot();
            WeldingCommon.Utils.CommonHelper.SetMainPage(page);
            int gas = (int)AuroraIO.Vendor.PAIX.PAIXIO.ePDOAddress.GasPin36;
            bool gasSeenOn = false;
            SequenceActionResult result = null;
            var done = new ManualResetEventSlim();

            // Started and not run: the test must read the gas output while the sequence is still
            // going. Blow on and off last 300 ms each.
            _Env.SequenceEntry[CommonSequenceIds.SeqTeachingRun].Start(new SeqTeachingRun_InitParam
            {
                IsObjectSelectAll = true, UseBlow = true, IntervalTimeBlowOn = 300, IntervalTimeBlowOff = 300,
            }, r => { result = r; done.Set(); });
            // Reads the gas bit every 10 ms until the callback fires, ORing the readings so any
            // moment it was on is caught.
            while (!done.Wait(10))
                gasSeenOn |= io._iOUnit.ReadDoBit(gas);

            Assert.True(((SeqTeachingRun_OutParam)result.Param).Success);
            Assert.True(gasSeenOn);
            // The gas is off again once the run has finished.
            Assert.False(io._iOUnit.ReadDoBit(gas));
            Assert.Equal(eListNo._List2, scanner.ExecutedList);
            Assert.Contains(scanner.GetList(eListNo._List2), c => c.Name == "ArcAbs");
            // The last immediate jump goes to (0, 0), the home position, and the correction table
            // is back to 1.
            ScannerCommand home = scanner.Immediate.Last(c => c.Name == "JumpAbs");
            Assert.Equal((0.0, 0.0), XY(home));
            Assert.Equal(1, scanner.CorrectionTable);
        }

        [Fact]
        public void TeachingRun_TurnsTheGasOffWhenTheStreamDeviceIsNotReady()
        {
            Scanner scanner = AddScanner();
            AddLaserAndPower();
            IODevice io = AddDevice("IO_Board", new IODevice(_Env, "IO_Board", true), new IOConfig());
            // A stream client that reports not connected, which the run with UseStream must
            // refuse.
            _Env.Services.Register(CommonServiceIds.StreamLBADClient, new StreamLBADClient { Connected = false });
            var page = new global::GUI.MainPage();
            page.ScannerCanvasCtrlTeaching.Model.ActiveLayer.Objects = LineArcDot();
            WeldingCommon.Utils.CommonHelper.SetMainPage(page);

            var result = Run(CommonSequenceIds.SeqTeachingRun, new SeqTeachingRun_InitParam { IsObjectSelectAll = true, UseBlow = true, UseStream = true });

            // The run ends without a result, nothing is executed, and both gas outputs are left
            // off.
            Assert.Null(result);
            Assert.Null(scanner.ExecutedList);
            Assert.False(io._iOUnit.ReadDoBit((int)AuroraIO.Vendor.PAIX.PAIXIO.ePDOAddress.GasPin36));
            Assert.False(io._iOUnit.ReadDoBit((int)AuroraIO.Vendor.PAIX.PAIXIO.ePDOAddress.GasPin35));
        }

        [Fact]
        public void ReceiveCellInfo_PutsTheTrackersCellAndLotIdsIntoTheProcessingWeldingData()
        {
            var tracker = AddDevice("CellTracker", new CellTracker("CellTracker", true), new CellTrackerConfig());
            // The tracker is given a cell id and a lot id before the sequence reads them.
            tracker.Feed("CELL-7", "LOT-3");

            var result = Run(CommonSequenceIds.SeqReceiveCellInfo, new SeqReceiveCellInfo_InitParam());

            Assert.True(((SeqReceiveCellInfo_OutParam)result.Param).Success);
            // The ids end up in Status's processing welding data, where the tracker's values can
            // be read back.
            Assert.Equal("CELL-7", Status.GetProcessingWeldingData().CellId);
            Assert.Equal("LOT-3", Status.GetProcessingWeldingData().LotId);
        }

        [Fact]
        public void AlarmManager_EmergencyStopsARunningSequenceForAFatalCode()
        {
            Scanner scanner = AddScanner();
            AddLaserAndPower();
            AddDevice("IO_Board", new IODevice(_Env, "IO_Board", true), new IOConfig());
            var page = new global::GUI.MainPage();
            page.ScannerCanvasCtrlTeaching.Model.ActiveLayer.Objects = LineArcDot();
            WeldingCommon.Utils.CommonHelper.SetMainPage(page);
            // 900001 is registered as Fatal, so stopping by this code counts as an emergency stop.
            _Env.Alarms.AddDescription(900001, AlarmLevel.Fatal, "test fatal");
            ISequence teaching = _Env.SequenceEntry[CommonSequenceIds.SeqTeachingRun];
            SequenceActionResult result = new SequenceActionResult();
            var done = new ManualResetEventSlim();
            // A 1000 ms blow-on keeps the run going past the 300 ms sleep, so it is still in Run
            // when the alarm arrives.
            teaching.Start(new SeqTeachingRun_InitParam { IsObjectSelectAll = true, UseBlow = true, IntervalTimeBlowOn = 1000 }, r => { result = r; done.Set(); });
            Thread.Sleep(300);
            Assert.Equal(SequenceRunState.Run, teaching.RunState);

            // Stopping by a fatal code ends the running sequence.
            AlarmManager.StopCommonSequenceByAlarm(900001);

            Assert.True(done.Wait(5000));
            // The callback still fires, with null, and no scanner list was executed.
            Assert.Null(result);
            Assert.Null(scanner.ExecutedList);
            // OnForceError drops both outputs and parks the head.
            Assert.Contains(scanner.Immediate, c => c.Name == "WriteDA" && Convert.ToUInt32(c.Args[0]) == 2);
        }

        [Fact]
        public void AlarmMonitoring_RaisesTheAlarmOfADeviceThatIsNotUp()
        {
            // The laser is registered but left inactive; the second constructor argument is false.
            AddDevice("Laser", new Laser("Laser", false), new LaserConfig(), activate: false);
            _Env.Alarms.AddDescription(AlarmCode.ALARM_DEVICE_LASER_DEACTIVATED, AlarmLevel.Major, "laser");
            // Replaces the sequence setting with the PLC, scanner, LBAD, OCT and chiller flags
            // off.
            _Env.Settings.Register(CommonSettingIds.Sequence, new SequenceSetting { PlcActivated = false, ScannerActivated = false, LbadActivated = false, OctActivated = false, ChillerActivated = false }, null);
            // The monitor is built directly from its builder and not taken from the registry.
            var monitor = new Sequence(_Env, CommonSequenceIds.AlarmMonitor, AlarmMonitoring.Builder());

            monitor.Start(null);
            // Polls for up to 5 s for the laser's deactivated alarm to become current.
            bool raised = SpinWait.SpinUntil(() => _Env.Alarms.GetCurrentAlarmCodes().Contains(AlarmCode.ALARM_DEVICE_LASER_DEACTIVATED), 5000);
            monitor.Stop();

            Assert.True(raised);
            // After Stop, the monitor finishes within 5 s.
            Assert.True(monitor.Wait(5000));
        }
    }
}
