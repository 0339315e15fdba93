using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Aurora;
using Aurora.Api;
using Aurora.Api.Manager;
using Aurora.View;
using AuroraLaser;
using AuroraLaserScanner;
using CoreUnit.Control.UserControl.Canvas;
using CoreUnit.Scanner.UserControl.ScannerCanvas;
using WeldingCommon.Sequences;
using WeldingCommon.Settings;
using WeldingCommon.Utils;
using WeldingCommon.Views;
using Xunit;

namespace WeldingCommon.Tests
{
    /// <summary>
    /// The scanner-operation, teaching and model-editor screens' view models and the WinForms teaching page, on the
    /// host and device stand-ins: what each command sends the scanner, starts, saves and shows.
    /// </summary>
    public class ScannerScreenTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder and
        /// environment.
        /// </summary>
        private readonly string _Dir;
        private readonly AuroraEnvironment _Env;
        /// <summary>
        /// A random recipe name keeps saved recipes from different runs apart.
        /// </summary>
        private readonly string _Recipe = "R" + Guid.NewGuid().ToString("N");

        public ScannerScreenTests()
        {
            _Dir = Path.Combine(Path.GetTempPath(), "ScannerScreenTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_Dir);
            _Env = new AuroraEnvironment(_Dir);
            Status.Init(_Env);
            _Env.Settings.Register(CommonSettingIds.SystemParameter, new SystemParameter { WeldLinesTaskTimeOut = 5 }, null);
            _Env.Settings.Register(CommonSettingIds.Sequence, new SequenceSetting(), null);
            _Env.Settings.Register(CommonSettingIds.UploadDatas, new SettingUploadDataList(), null);
            new MachineSequenceManager().Register(_Env, _Env.Sequences.Registrar);
            // Model name M1 is the key the auto-off shot test later uses for its equipment model.
            _Env.Recipes.RecipeList.Add(new RecipeItem { Id = 1, Name = _Recipe, ModelName = "M1" });
            _Env.Recipes.ActivatedId = 1;
            CommonHelper.SetMainPage(new global::GUI.MainPage());
            // Confirmation prompts raised by the commands then go ahead without a user.
            MessageUtil.Answer = true;
        }

        public void Dispose()
        {
            // An IOException, for example from a file still held open, is ignored so cleanup
            // cannot fail a test.
            try { Directory.Delete(_Dir, true); } catch (IOException) { }
        }

        private T AddDevice<T>(string id, T device, IDeviceConfig config) where T : Device
        {
            // The factory returns this same instance, so the test keeps a handle on the device it
            // registered; it is activated before use.
            _Env.Devices.Register(id, () => device, config);
            _Env.Devices[id].Activate();
            return device;
        }

        /// <summary>
        /// A 100 x 60 field gives the screen's limits of +-50 and +-30; jump speed 2000 is the
        /// value a jog restores.
        /// </summary>
        private Scanner AddScanner() => AddDevice("Scanner", new Scanner("Scanner", true), new ScannerConfig { ScanXSize = 100, ScanYSize = 60, JumpSpeed = 2000 });

        /// <summary>Runs the dispatcher (and the screens' poll timers) for a while.</summary>
        private static void Pump(int ms)
        {
            // Pushes a nested dispatcher frame that runs until the one-shot timer clears Continue,
            // letting dispatcher timers on this thread tick meanwhile.
            var frame = new DispatcherFrame();
            var stop = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(ms) };
            stop.Tick += (s, e) => { stop.Stop(); frame.Continue = false; };
            stop.Start();
            Dispatcher.PushFrame(frame);
        }

        /// <summary>A power calibration table of one beam, 0 to 1000 W over 0 to 10 V.</summary>
        private string FullPowerCalibration()
        {
            string csv = Path.Combine(_Dir, "cal.csv");
            // Two rows, 0 W at 0 V and 1000 W at 10 V, so 100 W per volt.
            File.WriteAllText(csv, "Index,DesiredPower,CalibratedPower,MeasuredVoltage\n0,0,0,0\n100,1000,1000,10\n");
            return csv;
        }

        /// <summary>
        /// Lists only the commands recorded after index from.
        /// </summary>
        private static List<(string Name, object[] Args)> Sent(Scanner scanner, int from) => scanner.Immediate.Skip(from).Select(c => (c.Name, c.Args)).ToList();

        [Fact]
        public void ScannerMotion_MovesInsideTheFieldAtTheChosenSpeedAndRefusesOutsideItOrWhileTheAutoRunRuns()
        {
            Scanner scanner = AddScanner();
            var vm = new UCScannerMotionViewModel(_Env, "Scanner");
            // Making the screen visible sets the limits from the field size.
            vm.CMD_VisibleChanged.Execute(true);
            Assert.Equal((-50.0, 50.0, -30.0, 30.0), (vm.CommandPosLimitMinX, vm.CommandPosLimitMaxX, vm.CommandPosLimitMinY, vm.CommandPosLimitMaxY));

            vm.StepValue = 10;
            vm.CMD_SpeedChanged.Execute("High");
            int n = scanner.Immediate.Count;
            vm.CMD_JogMove.Execute("Right");
            // The jog is wrapped in speed changes: High sets 3000, the move is relative, then the
            // configured 2000 is restored.
            Assert.Equal(new[] { "SetJumpSpeedCtrl", "JumpRel", "SetJumpSpeedCtrl" }, Sent(scanner, n).Select(c => c.Name));
            Assert.Equal(3000.0, Convert.ToDouble(scanner.Immediate[n].Args[0]));
            Assert.Equal(2000.0, Convert.ToDouble(scanner.Immediate[n + 2].Args[0]));

            // Absolute: X outside the field is refused, inside it keeps the scanner's Y.
            vm.CommandPosX = 60;
            n = scanner.Immediate.Count;
            vm.CMD_CommandPosMove.Execute("X");
            Assert.Empty(Sent(scanner, n));
            vm.CommandPosX = 40;
            vm.CMD_CommandPosMove.Execute("X");
            scanner.GetXYPos(out double x, out double y);
            Assert.Equal((40.0, 0.0), (x, y));

            // The poll shows the position; a jog past the field's edge from there is refused.
            Pump(300);
            Assert.Equal(40.0, vm.ScannerXPos);
            n = scanner.Immediate.Count;
            // 40 + 15 = 55 is past +50, so the jog is refused.
            vm.StepValue = 15;
            vm.CMD_JogMove.Execute("Right");
            Assert.Empty(Sent(scanner, n));

            // While the machine's auto run runs, no jog, not even home, and no command move.
            var gate = new ManualResetEventSlim();
            var autoRun = new SequenceBuilder();
            autoRun.AddAction("wait", (c, id, r) => { gate.Wait(); return SequenceAction.Ok(); });
            autoRun.Flows(autoRun.Init > autoRun["wait"] > autoRun.Final);
            _Env.Sequences.Register(CommonSequenceIds.SeqAutoRun, autoRun, null);
            _Env.SequenceEntry[CommonSequenceIds.SeqAutoRun].Start(null);
            vm.CMD_JogMove.Execute("Home");
            vm.CMD_CommandPosMove.Execute("X");
            Assert.Empty(Sent(scanner, n));
            gate.Set();
            // Waits up to 2 s for the auto run to return to idle before trying again.
            SpinWait.SpinUntil(() => _Env.SequenceEntry[CommonSequenceIds.SeqAutoRun].RunState == SequenceRunState.Idle, 2000);
            vm.CMD_JogMove.Execute("Home");
            // Home's command at index 1 is the absolute jump, after the speed command at index 0.
            Assert.Equal("JumpAbs", Sent(scanner, n)[1].Name);
            vm.CMD_VisibleChanged.Execute(false);
        }

        [Fact]
        public void LaserControl_ShootsAtPercentAndWattThroughThePowerCalibrationAndSwitchesOff()
        {
            Scanner scanner = AddScanner();
            string csv = Path.Combine(_Dir, "cal.csv");
            // Points at 0, 500 and 1000 W against 0, 5 and 10 V; both beams use this same file.
            File.WriteAllText(csv, "Index,DesiredPower,CalibratedPower,MeasuredVoltage\n0,0,0,0\n50,500,500,5\n100,1000,1000,10\n");
            _Env.Settings.Register(CommonSettingIds.LaserPowerCalParam, new LaserPowerCalParam { PowerCalibrationCenterBeamCSVFile = csv, PowerCalibrationRingBeamCSVFile = csv }, null);
            AddDevice("Laser", new Laser("Laser", true), new LaserConfig { TruFiberType = eTruFiberType.V30EDual });
            // Auto-off is unchecked here, so the commands go straight to the scanner's Immediate
            // record.
            var vm = new UCScannerLaserControlViewModel(_Env, "Scanner") { IsUseLaserAutoOffChecked = false, LaserPower1Percent = 20, LaserPower2Percent = 40, LaserPower1Watt = 300, LaserPower2Watt = 600 };

            int n = scanner.Immediate.Count;
            vm.CMD_LaserShotOnPercent.Execute(null);
            vm.CMD_LaserShotOnWatt.Execute(null);
            vm.CMD_LaserShotOff.Execute(null);

            List<(string Name, object[] Args)> sent = Sent(scanner, n);
            // 20 % and 40 % of 1000 W are 2 V and 4 V on the calibration, 300 W and 600 W are 3 V and 6 V: written x10.
            Assert.Equal(new[] { 20f, 40f, 30f, 60f }, sent.Where(c => c.Name == "WriteDA").Select(c => Convert.ToSingle(c.Args[1])));
            // Each shot writes one DA value per beam, sets the pulse and switches the signal on;
            // the off command ends with SetStandby.
            Assert.Equal(new[] { "WriteDA", "WriteDA", "SetLaserPulseCtrl", "LaserSignalOn", "WriteDA", "WriteDA", "SetLaserPulseCtrl", "LaserSignalOn", "LaserSignalOff", "SetStandby" },
                sent.Select(c => c.Name));
            Assert.Equal(1000u, Convert.ToUInt32(sent[2].Args[0]));
        }

        [Fact]
        public void LaserControl_AutoOffShotFiresOneTimedDotAtTheHeadThroughTheTeachingRun()
        {
            Scanner scanner = AddScanner();
            string csv = FullPowerCalibration();
            var cal = new LaserPowerCalParam { PowerCalibrationCenterBeamCSVFile = csv, PowerCalibrationRingBeamCSVFile = csv };
            // This table is loaded before it is registered.
            cal.Initialize(csv, csv);
            _Env.Settings.Register(CommonSettingIds.LaserPowerCalParam, cal, null);
            AddDevice("Laser", new Laser("Laser", true), new LaserConfig { TruFiberType = eTruFiberType.TRUFIBERTYPE_P });
            // The auto-off shot goes through the teaching run, so this test also registers an IO
            // board and the M1 equipment model.
            AddDevice("IO_Board", new AuroraIO.IODevice(_Env, "IO_Board", true), new AuroraIO.IOConfig());
            _Env.Models.Items[("M1", CommonModelIds.EquipmentSpecificModel)] = new WeldingCommon.Models.EquipmentSpecificModel();
            // The head sits at (4, -3); the shot's jump must go back there.
            scanner.JumpAbs(4, -3);
            var vm = new UCScannerLaserControlViewModel(_Env, "Scanner") { LaserPower1Percent = 20, LaserOnTime = 50 };
            // Only messages shown after this count are examined.
            int shown = Messages.Shown().Count;

            vm.CMD_LaserShotOnPercent.Execute(null);
            // Waits up to 5 s for either outcome, then requires success.
            Assert.True(SpinWait.SpinUntil(() => Messages.Shown().Skip(shown).Any(m => m.Kind == "Success" || m.Kind == "Warning"), 5000));

            Assert.Contains(Messages.Shown().Skip(shown), m => m.Kind == "Success");
            // The timed dot is read from list 2: the last absolute jump and the laser-on time of
            // 50 entered above.
            List<ScannerCommand> list = scanner.GetList(eListNo._List2);
            ScannerCommand jump = list.Last(c => c.Name == "JumpAbs");
            Assert.Equal((4.0, -3.0), (Convert.ToDouble(jump.Args[0]), Convert.ToDouble(jump.Args[1])));
            Assert.Equal(50.0, Convert.ToDouble(list.Single(c => c.Name == "LaserOnList").Args[0]));
            // Slot 127 carries the shot: 20 % of the 1000 W centre beam.
            Assert.Equal(200.0, ScannerCanvasUserCtrl.ScannerParams[127].LaserPower1);

            // The watt shot carries the watts entered.
            vm.LaserPower1Watt = 300;
            shown = Messages.Shown().Count;
            vm.CMD_LaserShotOnWatt.Execute(null);
            Assert.True(SpinWait.SpinUntil(() => Messages.Shown().Skip(shown).Any(m => m.Kind == "Success" || m.Kind == "Warning"), 5000));
            Assert.Equal(300.0, ScannerCanvasUserCtrl.ScannerParams[127].LaserPower1);
        }

        [Fact]
        public void TeachingPage_ImportsADxfFileAndItsRecipeSavesAndReloadsWithTheParameterTable()
        {
            global::GUI.MainPage page = CommonHelper.GetMainPage();
            string dxf = Path.Combine(_Dir, "part.dxf");
            // A minimal DXF of group-code and value pairs: a LINE from (1.5, 2) to (11.5, 2), an
            // ARC of radius 5 from 0 to 90 degrees, and a CIRCLE of radius 3. Only the line and
            // the arc are expected on the canvas.
            File.WriteAllLines(dxf, new[]
            {
                "0", "SECTION", "2", "HEADER", "0", "ENDSEC",
                "0", "SECTION", "2", "ENTITIES",
                "0", "LINE", "8", "0", "10", "1.5", "20", "2", "30", "0", "11", "11.5", "21", "2", "31", "0",
                "0", "ARC", "8", "0", "10", "0", "20", "0", "30", "0", "40", "5", "50", "0", "51", "90",
                "0", "CIRCLE", "8", "0", "10", "0", "20", "0", "40", "3",
                "0", "ENDSEC", "0", "EOF",
            });
            page.DxfParser(dxf);
            List<IDrawObject> objects = page.ScannerCanvasCtrlTeaching.Model.ActiveLayer.Objects;
            Assert.Equal(2, objects.Count);
            var line = (Line)objects[0];
            Assert.Equal((1.5, 2.0, 11.5, 2.0), (line.P1.X, line.P1.Y, line.P2.X, line.P2.Y));
            var arc = (Arc)objects[1];
            Assert.Equal((5f, 0f, 90f), (arc.Radius, arc.StartAngle, arc.SweepAngle));

            // What the teaching view model's save and reload do: the recipe keeps the objects and the parameter
            // table, the auto page shows the active recipe.
            ScannerCanvasUserCtrl.ScannerParams[1].MarkDelay = 150;
            RecipeHelper.SaveRecipe(_Recipe, true);
            CommonHelper.UpdateAutoRunPage();
            Assert.Equal(2, page.ScannerCanvasCtrlAutoPage.Model.ActiveLayer.Objects.Count);
            // Clears the page's objects and slot 1, so the reload has to restore both.
            page.ScannerCanvasCtrlTeaching.Model.ActiveLayer.Objects = new List<IDrawObject>();
            ScannerCanvasUserCtrl.ScannerParams[1] = new ScannerParam();
            RecipeHelper.OnActiveReloaded();
            Assert.Equal(new[] { "Line", "Arc" }, page.ScannerCanvasCtrlTeaching.Model.ActiveLayer.Objects.Select(o => o.Type));
            Assert.Equal(90f, ((Arc)page.ScannerCanvasCtrlTeaching.Model.ActiveLayer.Objects[1]).SweepAngle, 3);
            Assert.Equal(150u, ScannerCanvasUserCtrl.ScannerParams[1].MarkDelay);
            // SelectedRecipe is the active recipe's id and name.
            Assert.Equal((1, _Recipe), RecipeHelper.SelectedRecipe);

            // The test-sequence screen's upload, on the start's registrations, sends the page's objects to the scanner.
            using (var start = new HostStart())
            {
                string csv = FullPowerCalibration();
                var cal = (LaserPowerCalParam)start.Env.SettingEntry[CommonSettingIds.LaserPowerCalParam];
                // Both beams point at the full-power table written above.
                cal.PowerCalibrationCenterBeamCSVFile = cal.PowerCalibrationRingBeamCSVFile = csv;
                var vm = new UCTestSequenceViewModel(start.Env);
                vm.CMD_RunSeqUploadWeldingList.Execute("Run");
                // Waits up to 5 s for the upload's success message.
                Assert.True(SpinWait.SpinUntil(() => Messages.Shown().Any(m => m.Text == "Success SeqUploadWeldingList"), 5000));
                List<ScannerCommand> list = ((Scanner)start.Env.DeviceManager[CommonDeviceIds.Scanner]).GetList(eListNo.USER_LIST_1);
                // Only the absolute commands are compared: a jump and mark for the line, then a
                // jump and arc for the arc.
                Assert.Equal(new[] { "JumpAbs", "MarkAbs", "JumpAbs", "ArcAbs" }, list.Where(c => c.Name.EndsWith("Abs")).Select(c => c.Name));
            }
        }
    }
}
