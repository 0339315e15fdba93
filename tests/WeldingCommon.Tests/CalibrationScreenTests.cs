/*
 * Each test gets a fresh temporary folder and an AuroraEnvironment built on it, with Status bound
 * to that environment before the test body runs. The two calibration tests drive a view model or a
 * parameter object directly against files in that folder. The RCC test instead takes its own host
 * from CameraTests.StartWithCamera. Dispose clears the static main page and removes the folder, so
 * no test leaks state into the next.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Aurora;
using Aurora.Api;
using AuroraLaser;
using CoreUnit.Control.UserControl.Canvas;
using Newtonsoft.Json;
using OpenCvSharp;
using VisionCommon;
using WeldingCommon.Alarm;
using WeldingCommon.Data;
using WeldingCommon.Sequences;
using WeldingCommon.Settings;
using WeldingCommon.Utils;
using WeldingCommon.Views;
using Xunit;
using Point = OpenCvSharp.Point;

namespace WeldingCommon.Tests
{
    /// <summary>
    /// The calibration screens where no WPF type is in the way: power profiles on the laser stand-in,
    /// the power calibration table through LaserPowerCalParam, and the RCC manual run through the start,
    /// on the machine's camera begun behind its licence check.
    /// </summary>
    public class CalibrationScreenTests : IDisposable
    {
        private readonly string _Dir;
        private readonly AuroraEnvironment _Env;

        public CalibrationScreenTests()
        {
            // The "N" format gives 32 hex digits with no dashes, so every test instance gets its
            // own folder, even when runs overlap.
            _Dir = Path.Combine(Path.GetTempPath(), "CalibrationScreenTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_Dir);
            _Env = new AuroraEnvironment(_Dir);
            // Status is static, so it is re-initialised with each test's own environment.
            Status.Init(_Env);
        }

        public void Dispose()
        {
            // The RCC test sets a static main page; clearing it here keeps it from reaching the
            // next test.
            CommonHelper.SetMainPage(null);
            // Deletion is best effort: an IOException is ignored so cleanup never fails a test,
            // but any other exception still propagates.
            try { Directory.Delete(_Dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// Registers a factory that hands back the already built device together with its config,
        /// activates the device through the environment's registry, and returns the same instance
        /// so the test can call it directly.
        /// </summary>
        private T AddDevice<T>(string id, T device, IDeviceConfig config) where T : Device
        {
            _Env.Devices.Register(id, () => device, config);
            _Env.Devices[id].Activate();
            return device;
        }

        /// <summary>
        /// A profile with a single segment lasting time, ramping from start to end percent.
        /// </summary>
        private static PowerProfile Step(double time, double start, double end)
            => new PowerProfile { PowerProfileParams = { new PowerProfileParam { Time = time, StartPowerPercent = start, EndPowerPercent = end } } };

        [Fact]
        public void PowerProfile_ProfilesLoadAddCopyDeleteOnTheLaserAndTheSelectedOneIsCharted()
        {
            string file = Path.Combine(_Dir, "PowerProfile.json");
            var root = new TopRootObject();
            // One list holding three one-step profiles of 2, 3 and 5 time units, for a total of
            // 10.
            root.PowerProfilesLists.Add(new PowerProfilesList { PowerProfiles = { Step(2, 0, 50), Step(3, 50, 50), Step(5, 50, 0) } });
            File.WriteAllText(file, JsonConvert.SerializeObject(root));
            Laser laser = AddDevice("Laser", new Laser("Laser", true), new LaserConfig { PowerProfileFile = file });
            var vm = new UCPowerProfileViewModel(_Env, "Laser");

            vm.CMD_LoadProfiles.Execute(null);
            Assert.Equal(new[] { "Profile 1" }, vm.ProfileList);
            Assert.Equal("Profile 1", vm.ProfileListSelectedItem);

            // Each step is a line over its share of the profile's total time (2 + 3 + 5).
            vm.UpdateListboxPowerProfile(0);
            Assert.Equal(new[] { "Parameter 1", "Parameter 2", "Parameter 3" }, vm.ListboxProfileList);
            var lines = vm.ChartPowerProfile.Select(s => s.Values.Points.Cast<LiveCharts.Defaults.ObservablePoint>().Select(p => (p.X, p.Y)).ToArray()).ToList();
            Assert.Equal(3, lines.Count);
            // The X values are cumulative time over total time: 2/10 = 0.2, (2+3)/10 = 0.5, 10/10
            // = 1.0. Each segment's Y runs from its start percent to its end percent.
            Assert.Equal(new[] { (0.0, 0.0), (0.2, 50.0) }, lines[0]);
            Assert.Equal(new[] { (0.2, 50.0), (0.5, 50.0) }, lines[1]);
            Assert.Equal(new[] { (0.5, 50.0), (1.0, 0.0) }, lines[2]);

            vm.CMD_CopyProfiles.Execute(null);
            vm.CMD_AddProfiles.Execute(null);
            Assert.Equal(new[] { "Profile 1", "Profile 2", "Profile 3" }, vm.ProfileList);
            Assert.Equal("Profile 3", vm.ProfileListSelectedItem);
            TopRootObject saved = laser.LoadPowerProfile();
            // The copy duplicated the selected list, with all three profiles, at index 1. The
            // added list at index 2 holds a single profile. Both are already saved in the laser's
            // file.
            Assert.Equal(3, saved.PowerProfilesLists[1].PowerProfiles.Count);
            Assert.Single(saved.PowerProfilesLists[2].PowerProfiles);

            vm.ProfileListSelectedIndex = 0;
            vm.CMD_DeleteProfiles.Execute(null);
            // Names follow position, so after deleting index 0 the two remaining lists are
            // renumbered "Profile 1" and "Profile 2".
            Assert.Equal(new[] { "Profile 1", "Profile 2" }, vm.ProfileList);
            Assert.Equal(2, laser.LoadPowerProfile().PowerProfilesLists.Count);
        }

        [Fact]
        public void PowerCalibration_TableBuiltAndSavedPerBeamIsReadBackWithItsMaximumPower()
        {
            var param = new LaserPowerCalParam
            {
                PowerCalibrationCenterBeamCSVFile = Path.Combine(_Dir, "Center.csv"),
                PowerCalibrationRingBeamCSVFile = Path.Combine(_Dir, "Ring.csv"),
            };

            param.InitializeTable(2000, 30, out DataTable center, (uint)LaserPowerCalParam.beamMode.Center);
            param.InitializeTable(1000, 25, out DataTable ring, (uint)LaserPowerCalParam.beamMode.Ring);
            // Index 0, 30, 60, 90 and the closing 100 % row at the maximum.
            Assert.Equal(new[] { 0.0, 30, 60, 90, 100 }, center.Rows.Cast<DataRow>().Select(r => Convert.ToDouble(r[0])));
            // Row 3 is the 90 % row, and 90 % of the 2000 maximum is 1800.
            Assert.Equal(1800.0, Convert.ToDouble(center.Rows[3][1]));
            param.SaveTable(center, (uint)LaserPowerCalParam.beamMode.Center);
            param.SaveTable(ring, (uint)LaserPowerCalParam.beamMode.Ring);

            // A fresh instance reads both CSV files back, so the checks below see what SaveTable
            // wrote.
            var reloaded = new LaserPowerCalParam();
            reloaded.Initialize(param.PowerCalibrationCenterBeamCSVFile, param.PowerCalibrationRingBeamCSVFile);
            // The maxima are static properties, not members of reloaded.
            Assert.Equal(2000.0, LaserPowerCalParam.MaxCenterPower);
            Assert.Equal(1000.0, LaserPowerCalParam.MaxRingPower);
            Assert.Equal(5, reloaded.CenterCalibrationTable.Rows.Count);
        }

        [Fact]
        public void ManualRunRCC_ScoutsTheFieldAndPublishesItsImageWithTheWeldPathAroundTheRecipesRCCArc()
        {
            // The scout's one tile (10 mm) is the camera's frame: a white disc (radius 200 px at (560, 450)) on black.
            var disc = new Mat(1000, 1000, MatType.CV_8UC3, Scalar.All(0));
            Cv2.Circle(disc, new Point(560, 450), 200, Scalar.All(255), -1);
            // 10 um pixels at magnification 1: 0.01 mm a pixel, the image centre at (0, 0) mm, Y up.
            var parameter = new SystemParameter
            {
                CameraPixelSize = 10, LensMagnification = 1, Radius = 2, Margin = 20, PointNum = 360, CVThreshold = 50, DetectPointPercent = 80,
                dMergeDist = 30, nMaxArcRadius = 1000, nLineTolerance = 1, nArcTolerance = 3, ScoutField = new TELVINIXSizeF(10, 10),
            };
            var published = new List<UpdateManualRunResult>();
            // Every message published under the RCC sequence's id is collected. A message whose
            // Param is not an UpdateManualRunResult is added as null.
            using (HostStart start = CameraTests.StartWithCamera(disc, parameter))
            using (start.Env.EventObservable.AsObservable(CommonSequenceIds.SeqManualRunRCC).Subscribe(m => published.Add(m.Param as UpdateManualRunResult)))
            {
                var mainPage = new global::GUI.MainPage();
                CommonHelper.SetMainPage(mainPage);
                // At 0.01 mm a pixel with the image centre at (0, 0) and Y up, this arc maps onto
                // the disc. The centre's X is 500 + 0.6/0.01 = 560 px and its Y is 500 - 0.5/0.01
                // = 450 px, and the 2 mm radius is 200 px.
                mainPage.ScannerCanvasCtrlTeaching.Model.Layers[0].Objects.Add(new Arc { Center = new UnitPoint(0.6, 0.5), Radius = 2f, StartAngle = 0, SweepAngle = 360, RCCArc = true });

                SequenceActionResult result = start.Env.Sequences.Get(CommonSequenceIds.SeqManualRunRCC).Run(new ScoutSeqParams(VisionRecipeManager.GetFovInfos()[0], eDisplayType.RCC));

                Assert.True(((SeqManualRunRCC_OutParam)result.Param).Success);
            }
            // These checks run after the using block has disposed the subscription and the host,
            // so only what was published during the run counts.
            UpdateManualRunResult run = Assert.Single(published);
            Assert.Equal(new Size(1000, 1000), run.ResultImage.Size());
            // At takes the row first, so (450, 560) is the disc centre. It stays white, which
            // shows the published image is the grabbed frame.
            Assert.Equal(255, run.ResultImage.At<Vec3b>(450, 560).Item0);
            Assert.NotEmpty(run.PathItemList);
            // The path runs on the disc's edge: every start point lies about 200 px from its centre.
            foreach (var item in run.PathItemList)
            {
                item.GetStart(out long x, out long y);
                // The accepted band is 200 px plus or minus 10 px.
                Assert.InRange(Math.Sqrt((x - 560) * (x - 560) + (y - 450) * (y - 450)), 190, 210);
            }
        }
    }
}
