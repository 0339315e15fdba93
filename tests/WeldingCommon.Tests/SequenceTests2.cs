using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Aurora;
using Aurora.Api;
using Aurora.Api.DataType;
using AuroraCellTracker;
using AuroraLaserScanner;
using AuroraOCT;
using AuroraPLC;
using VisionCommon;
using WeldingCommon.Alarm;
using WeldingCommon.Data;
using WeldingCommon.Devices;
using WeldingCommon.Sequences;
using WeldingCommon.Sequences.Main;
using WeldingCommon.Settings;
using WeldingCommon.Vision.Camera;
using Xunit;
using static WeldingCommon.Devices.PLCController;

namespace WeldingCommon.Tests
{
    /// <summary>
    /// The rest of the module's sequences, run as SequenceTests runs them: registered by MachineSequenceManager,
    /// started through the host stand-in's engine on device stand-ins, read back from what the stand-ins recorded
    /// and what the sequences handed back. The camera is the machine's MachineCamera_A: its activation stops at the
    /// MIL licence check, so its grabs are refused.
    /// </summary>
    public class SequenceTests2 : IDisposable
    {
        /// <summary>
        /// Unique per instance, so parallel or repeated runs never share files; the PLC memory-map
        /// CSVs are written here too.
        /// </summary>
        private readonly string _Dir;
        private readonly AuroraEnvironment _Env;
        // The vision state is static: the tests leave it as they found it.
        private static readonly System.Reflection.FieldInfo _RecipeLoaded = typeof(VisionRecipeManager).GetField("_loaded", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        /// <summary>
        /// Field initializers run before the constructor and before any test changes these statics,
        /// so these hold the values Dispose writes back.
        /// </summary>
        private readonly IAuroraEnvironment _VisionEnvBefore = VisionEnv.AuroraEnv;
        private readonly VisionRecipe _RecipeBefore = RecipeFileManager.Recipe;
        /// <summary>
        /// The field is private and static, so it is read through reflection with a null target.
        /// </summary>
        private readonly object _RecipeLoadedBefore = _RecipeLoaded.GetValue(null);
        /// <summary>
        /// Registered as this very instance, so tests can read what the sequences write into it;
        /// "before" lets the scout tests show that no new field image was saved.
        /// </summary>
        private readonly SystemParameter _SystemParameter = new SystemParameter { WeldLinesTaskTimeOut = 5, ScannerFieldImageFile = "before" };

        public SequenceTests2()
        {
            // The "N" format gives 32 hex digits without hyphens, which keeps the directory name
            // plain.
            _Dir = Path.Combine(Path.GetTempPath(), "SequenceTests2_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_Dir);
            _Env = new AuroraEnvironment(_Dir);
            SequenceTests.AlarmBinding.Bind(_Env);
            Status.Init(_Env);
            // The same object kept in _SystemParameter is registered, not a copy made here.
            _Env.Settings.Register(CommonSettingIds.SystemParameter, _SystemParameter, null);
            _Env.Settings.Register(CommonSettingIds.Sequence, new SequenceSetting(), null);
            _Env.Settings.Register(CommonSettingIds.UploadDatas, new SettingUploadDataList(), null);
            // Registered after the settings, so Seq and SequenceEntry can find every module
            // sequence by id.
            new MachineSequenceManager().Register(_Env, _Env.Sequences.Registrar);
        }

        public void Dispose()
        {
            // Restored so later tests, including other classes sharing these statics, see the
            // state they expect.
            VisionEnv.AuroraEnv = _VisionEnvBefore;
            RecipeFileManager.Recipe = _RecipeBefore;
            _RecipeLoaded.SetValue(null, _RecipeLoadedBefore);
            // Every registered device is deactivated, the camera included, even though its
            // activation failed.
            foreach (Device device in _Env.DeviceManager.GetDevices())
                device.Deactivate();
            // A failed delete is ignored so cleanup never fails a test; at worst a temp directory
            // is left behind.
            try { Directory.Delete(_Dir, true); } catch (IOException) { }
        }

        private T AddDevice<T>(string id, T device, IDeviceConfig config) where T : Device
        {
            // The factory returns the instance built by the caller, so the test holds the same
            // object the environment uses and can read what it recorded.
            _Env.Devices.Register(id, () => device, config);
            // Activate's result is not checked here, unlike in AddCamera, where failure is
            // expected.
            _Env.Devices[id].Activate();
            return device;
        }

        private Scanner AddScanner() => AddDevice("Scanner", new Scanner("Scanner", true), new ScannerConfig());

        private Sequence Seq(string id) => _Env.Sequences.Get(id);

        private static (double X, double Y) XY(ScannerCommand c) => (Convert.ToDouble(c.Args[0]), Convert.ToDouble(c.Args[1]));

        /// <summary>
        /// The camera Cam0 with three scout tiles (PosIdx 2, 0, 1; the PosIdx 0 tile disabled), activated as the
        /// setup does: it stops at the MIL licence check. The FOV names it.
        /// </summary>
        private (FovInfo Fov, MachineCamera_A Camera) AddCamera()
        {
            // Points the static vision environment at this test's environment; Dispose restores
            // the earlier one.
            VisionEnv.AuroraEnv = _Env;
            var config = new CamConfig { ImageSize = new ImageSize(8, 6), GrabTimeout_Ms = 20 };
            // One row of three 8x6 tiles laid side by side at x = 0, 8 and 16. In PosIdx order: 0
            // is the disabled middle tile, 1 sits at (4, 1) plus offset (0.5, 0) = (4.5, 1.0), and
            // 2 sits at (-4, 0).
            config.ChildImage.ColCnt = 3;
            config.ChildImage.RowCnt = 1;
            config.ChildImage.ChildBufRowCols.AddRange(new[]
            {
                new ChildBufRowCol { PosIdx = 2, ColIdx = 0, MotorPos = new MotionPoint(-4, 0), Rect = new System.Drawing.Rectangle(0, 0, 8, 6) },
                new ChildBufRowCol { PosIdx = 0, ColIdx = 1, MotorPos = new MotionPoint(0, 0), Rect = new System.Drawing.Rectangle(8, 0, 8, 6), Enabled = false },
                new ChildBufRowCol { PosIdx = 1, ColIdx = 2, MotorPos = new MotionPoint(4, 1), MotorPosOffset = new MotionPoint(0.5, 0), Rect = new System.Drawing.Rectangle(16, 0, 8, 6) },
            });
            var camera = new MachineCamera_A("Cam0");
            // Registered directly instead of through AddDevice, because its activation is expected
            // to fail and is checked just below.
            _Env.Devices.Register("Cam0", () => camera, config);
            // A non-zero return from Activate is a failure; the camera then stays inactive.
            Assert.NotEqual(0, _Env.Devices["Cam0"].Activate());
            Assert.False(camera.IsActivated);
            // The FOV is named FOV1, the FovId that the calibration patterns refer to.
            return (new FovInfo { Name = "FOV1", UnitId = eUnitId.BOTTOM, SubSysId = eSubSysId.BOTTOM_CAM1, CamId = "Cam0" }, camera);
        }

        [Fact]
        public void ScannerCalibration_PublishesOneGridItemPerPointFromThePatternResults()
        {
            Scanner scanner = AddScanner();
            (FovInfo fov, _) = AddCamera();
            var recipe = new FovRecipe { FovInfo = fov };
            recipe.MainPatterns.Add(new PatternInfo { PatternId = "Cal0", PatternClass = "MachinePattern_A", FovId = "FOV1" });
            recipe.MainPatterns.Add(new PatternInfo { PatternId = "Cal1", PatternClass = "MachinePattern_A", FovId = "FOV1" });
            RecipeFileManager.Recipe = new VisionRecipe { FovRecipes = { recipe } };
            // Sets the private loaded flag so the recipe just assigned counts as loaded; Dispose
            // restores the old flag.
            _RecipeLoaded.SetValue(null, true);
            var items = new List<UpdateDataGridItem>();
            // Every event published under the calibration id carries an UpdateDataGridItem; the
            // using ends the subscription before the asserts run.
            using (_Env.EventObservable.AsObservable(CommonSequenceIds.SeqScannerCalibration).Subscribe(m => items.Add((UpdateDataGridItem)m.Param)))
            {
                // A 2 x 2 grid with unit length 10 centred on the origin gives points at ±5 on
                // each axis.
                var result = Seq(CommonSequenceIds.SeqScannerCalibration).Run(new SeqScannerCalibration_InitParam
                {
                    FovInfo = fov, IsVisionCalibration = true, ColumnCount = 2, RowCount = 2, UnitLength = 10, CheckOffset = 0.05,
                });

                // Refused grabs do not make calibration fail.
                Assert.True(((SeqScannerCalibration_OutParam)result.Param).Success);
            }

            // The camera refuses every grab, the machine's pattern finds nothing in it, so each point gets a zero
            // correction, in the grid's order.
            Assert.Equal(new[] { 0, 1, 2, 3 }, items.Select(i => i.Upositionindex));
            // With nothing found in any grab, every point's vision offset is (0, 0).
            Assert.All(items, i => Assert.Equal((0, 0), (i.UVisionX, i.UVisionY)));
            List<ScannerCommand> jumps = scanner.Immediate.Where(c => c.Name == "JumpAbs").ToList();
            // X is the outer loop: (-5,-5), (-5,5), (5,-5), (5,5), then a final jump back to
            // (0,0).
            Assert.Equal(new[] { (-5.0, -5.0), (-5.0, 5.0), (5.0, -5.0), (5.0, 5.0), (0.0, 0.0) }, jumps.Select(XY));
            Assert.DoesNotContain(scanner.Immediate, c => c.Name == "JumpRel");
            Assert.Equal(1, scanner.CorrectionTable);
        }

        [Fact]
        public void ScoutNormal_JumpsToTheFirstEnabledFieldAndEndsWhereTheCameraRefusesTheGrab()
        {
            Scanner scanner = AddScanner();
            (FovInfo fov, _) = AddCamera();
            WeldingCommon.Utils.CommonHelper.SetMainPage(new global::GUI.MainPage());
            Sequence scout = Seq(CommonSequenceIds.SeqScoutNormal);

            // The scout walks the tiles in PosIdx order.
            var result = scout.Run(new SeqScoutNormal_InitParam { ScoutSeqParams = new ScoutSeqParams(fov, eDisplayType.ScoutNormal) });

            // PosIdx order: the disabled tile is skipped, the next one (motor position plus offset) is grabbed; the
            // refused grab hands back no image, and copying it into the field image ends the run.
            Assert.Null(result);
            // A null result from Run comes with the failure kept in LastError.
            Assert.NotNull(scout.LastError);
            // PosIdx 0 is disabled, so the only absolute jump goes to PosIdx 1 at (4, 1) + (0.5,
            // 0) = (4.5, 1.0); the run stops before PosIdx 2.
            Assert.Equal(new[] { (4.5, 1.0) }, scanner.Immediate.Where(c => c.Name == "JumpAbs").Select(XY));
            Assert.Contains(scanner.Immediate, c => c.Name == "SetScannerDelay" && Convert.ToUInt32(c.Args[0]) == 500u);
            // Nothing was saved: the setting still names the earlier image.
            Assert.Equal("before", _SystemParameter.ScannerFieldImageFile);
        }

        [Fact]
        public void ScoutFlyingVision_ListsAPulsePerEnabledFieldAndEndsWhenTheCameraRefusesToFly()
        {
            Scanner scanner = AddScanner();
            (FovInfo fov, _) = AddCamera();

            // The flying scout queues its moves into scanner list 3 instead of jumping
            // immediately.
            var result = Seq(CommonSequenceIds.SeqScoutFlyingVision).Run(new SeqScoutFlyingVision_InitParam
            {
                ScoutSeqParams = new ScoutSeqParams(fov, eDisplayType.SCOUT), WeldingScannerListNo = eListNo.List3,
            });

            Assert.Null(result);
            // The first tile in PosIdx order is disabled, so the head is not moved before the list.
            Assert.DoesNotContain(scanner.Immediate, c => c.Name == "JumpAbs");
            // The queued commands are read back from List3, the list number passed in.
            List<ScannerCommand> list = scanner.GetList(eListNo.List3);
            // Enabled tiles in PosIdx order: PosIdx 1 at (4.5, 1.0), then PosIdx 2 at (-4, 0),
            // which has no offset.
            Assert.Equal(new[] { (4.5, 1.0), (-4.0, 0.0) }, list.Where(c => c.Name == "JumpAbs").Select(XY));
            var pulses = list.Where(c => c.Name == "SetLaserPinOutList").Select(c => Convert.ToInt32(c.Args[0]));
            // Each of the two enabled tiles gets a pin-high then pin-low pair, giving four
            // entries.
            Assert.Equal(new[] { 1, 0, 1, 0 }, pulses);
            // Exposure delay 5 less the one unit already waited.
            Assert.Equal(2, list.Count(c => c.Name == "LongDelay" && Convert.ToUInt32(c.Args[0]) == 4u));
            // StartFlying is refused by the unlicensed camera: the list is never executed, nothing is saved.
            Assert.Null(scanner.ExecutedList);
            // The list never ran, so the setting still holds its initial marker.
            Assert.Equal("before", _SystemParameter.ScannerFieldImageFile);
        }

        /// <summary>The PLC with memory maps for the weld-complete and page-change handshake.</summary>
        private CommonPLCController AddPlc()
        {
            // Writes a memory-map CSV with its header row and the given rows into the test
            // directory and returns the file's path.
            string Map(string name, params string[] rows)
            {
                string path = Path.Combine(_Dir, name + ".csv");
                File.WriteAllLines(path, new[] { "Name,Offset,Address,Description" }.Concat(rows));
                return path;
            }
            // Each handshake input bit has a matching output bit at the same offset (0x00, 0x08,
            // 0x12), and the page number word sits at offset 0x01 on both sides.
            var config = new PLCConfig
            {
                BitInputPath = Map("BitIn", "PLC_LIVE_STATUS,0x00,M1000,live", "PLC_PAGE_CHANGE_REQ,0x08,M1008,page req", "PLC_WELD_COMPLETE_ACK,0x12,M1018,ack"),
                BitOutputPath = Map("BitOut", "PC_LIVE_STATUS,0x00,M2000,live", "PC_PAGE_CHANGE_COMPLETE,0x08,M2008,page done", "PC_WELD_COMPLETE,0x12,M2018,weld done"),
                WordInputPath = Map("WordIn", "PLC_PAGE_NO,0x01,D1001,page"),
                WordOutputPath = Map("WordOut", "PC_PAGE_NO,0x01,D2001,page"),
            };
            // The controller also gets the environment itself as a constructor argument.
            return AddDevice("PLC", new CommonPLCController("PLC", ePLCNetType.PLC_MELSEC_NET, true, PLCMMapFileType.MMAP_FILE_TYPE_CSV, _Env), config);
        }

        [Fact]
        public void ReportCellResult_WritesTheEdcDataAsACsvRow()
        {
            AddDevice("CellTracker", new CellTracker("CellTracker", true), new CellTrackerConfig());
            AddDevice("OCT", new OCT("OCT", true), new OCTConfig());
            AddPlc();
            // Fills the welding data currently being processed, which is what the report reads.
            WeldingData data = Status.GetProcessingWeldingData();
            data.CellId = "CELL-9";
            data.LotId = "LOT-4";
            data.LBAD_Judge = "OK";
            data.LDD_Judge = "NG";
            // The report goes under the DATA_PATH app setting in _report/EDC, in a file named for
            // today's date as yyyyMMdd.
            string file = Path.Combine(ConfigurationManager.AppSettings.Get("DATA_PATH"), "_report", "EDC", $"{DateTime.Now:yyyyMMdd}_EDC.csv");
            // Removing an earlier file means the read-back holds only this run's header and row.
            File.Delete(file);

            var result = Seq(CommonSequenceIds.SeqReportCellResult).Run(new SeqReportCellResult_InitParam { EDC_Interface = new WeldingCommon.RMS.EDC() });

            Assert.True(((SeqReportCellResult_OutParam)result.Param).Success);
            // The file is read as UTF-16 (Encoding.Unicode).
            string[] lines = File.ReadAllLines(file, Encoding.Unicode);
            Assert.Equal(2, lines.Length);
            Assert.Equal("Time,CellId,LotId,LBAD_Judge,LDD_Judge,VisionNG", lines[0]);
            // EndsWith skips the leading time column; VisionNG is False because no vision NG was
            // set.
            Assert.EndsWith(",CELL-9,LOT-4,OK,NG,False", lines[1]);
        }

        [Fact]
        public void CheckWeldingComplete_AcknowledgeEndsTheWeldAndPageRequestHandsBackThePage()
        {
            CommonPLCController plc = AddPlc();
            // Handshake bits are M-type devices.
            const ePLCDevice M = ePLCDevice.PLC_DEVICE_TYPE_MX_M;
            var init = new SeqCheckWeldingComplete_InitParam
            {
                WeldingCompleteAddress = (int)eCommonBitOutput.PC_WELD_COMPLETE,
                WeldingCompleteAckAddress = (int)eCommonBitInput.PLC_WELD_COMPLETE_ACK,
                PageChangeRequestAddress = (int)eCommonBitInput.PLC_PAGE_CHANGE_REQ,
                PageChangeCompleteAddress = (int)eCommonBitOutput.PC_PAGE_CHANGE_COMPLETE,
                PageNoAddress = (int)eCommonWordInput.PLC_PAGE_NO,
            };
            // SequenceEntry gives the ISequence, whose Start runs the sequence asynchronously with
            // a completion callback, so the test can act as the PLC while it runs.
            ISequence seq = _Env.SequenceEntry[CommonSequenceIds.SeqCheckWeldingComplete];
            // ReadOutBit returns a tuple, and Item2 holds the bit value.
            bool PcBit(eCommonBitOutput bit) => plc.ReadOutBit(bit).Item2;
            // Writes the PLC's input bits, playing the PLC side.
            void PlcBit(eCommonBitInput bit, bool on) => plc.WriteBit((int)bit, on, M, false);
            SeqCheckWeldingComplete_OutParam RunWithPlc(Action plcSide)
            {
                SequenceActionResult result = null;
                var done = new ManualResetEventSlim();
                seq.Start(init, r => { result = r; done.Set(); });
                // Waits up to 3 s for the PC to raise weld-complete before the PLC side reacts.
                Assert.True(SpinWait.SpinUntil(() => PcBit(eCommonBitOutput.PC_WELD_COMPLETE), 3000));
                plcSide();
                // Waits up to 5 s for the sequence's callback to signal completion.
                Assert.True(done.Wait(5000));
                return (SeqCheckWeldingComplete_OutParam)result.Param;
            }

            // The PLC acknowledges: the PC drops its bit, and ends once the acknowledge is gone.
            SeqCheckWeldingComplete_OutParam ack = RunWithPlc(() =>
            {
                PlcBit(eCommonBitInput.PLC_WELD_COMPLETE_ACK, true);
                Assert.True(SpinWait.SpinUntil(() => !PcBit(eCommonBitOutput.PC_WELD_COMPLETE), 3000));
                PlcBit(eCommonBitInput.PLC_WELD_COMPLETE_ACK, false);
            });
            Assert.True(ack.Success);
            Assert.True(ack.IsComplete);
            // No page request came, so the page stays 0.
            Assert.Equal(0, (int)ack.PageNo);

            // The PLC asks for page 3: the PC drops weld-complete, reads the page, answers page-change-complete
            // until the request is gone.
            plc.WriteWord((int)eCommonWordInput.PLC_PAGE_NO, 3, ePLCDevice.PLC_DEVICE_TYPE_MX_D, false);
            SeqCheckWeldingComplete_OutParam page = RunWithPlc(() =>
            {
                PlcBit(eCommonBitInput.PLC_PAGE_CHANGE_REQ, true);
                Assert.True(SpinWait.SpinUntil(() => PcBit(eCommonBitOutput.PC_PAGE_CHANGE_COMPLETE), 3000));
                // Weld-complete has already been dropped by the time page-change-complete is
                // answered.
                Assert.False(PcBit(eCommonBitOutput.PC_WELD_COMPLETE));
                PlcBit(eCommonBitInput.PLC_PAGE_CHANGE_REQ, false);
            });
            Assert.True(page.Success);
            Assert.False(page.IsComplete);
            Assert.Equal(3, (int)page.PageNo);
            // Once the request is gone, the PC has also cleared page-change-complete.
            Assert.False(PcBit(eCommonBitOutput.PC_PAGE_CHANGE_COMPLETE));
        }
    }
}
