/*
 * Tests the module pieces that read the environment's SystemParameter: the parameter manager that
 * follows saves of it, the scout field tiling, the laser power calibration tables, and the
 * in-memory and file-backed history services. NewHost registers only a SystemParameter. WeldingCam
 * adds a Cam0 config and points the static VisionEnv at the environment, and is called before the
 * code that reads the camera. The static vision recipe is swapped in and restored in a finally
 * block. The history tests pump a WPF dispatcher frame before reading results.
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
    /// The module's settings, alarms, status, data and setup hooks on the host stand-in's environment.
    /// </summary>
    public class HostCoreTests
    {
        /// <summary>
        /// A new GUID folder for each call keeps the saved setting and camera files of different
        /// tests apart.
        /// </summary>
        private static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "wc-host-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// When the folder already holds a saved parameter, the entry comes back with the saved
        /// values, as the reload at the end of the tiling test shows.
        /// </summary>
        private static AuroraEnvironment NewHost(string dir)
        {
            var env = new AuroraEnvironment(dir);
            env.Settings.Register(CommonSettingIds.SystemParameter, new SystemParameter(), null);
            return env;
        }

        private static CamConfig WeldingCam(AuroraEnvironment env)
        {
            // A 2000 x 1000 image at ratio 0.5 each way gives the 1000 x 500 child image that the
            // tiling test checks.
            var cam = new CamConfig { ImageSize = new Aurora.Api.DataType.ImageSize(2000, 1000), ImageSizeRatioX = 0.5, ImageSizeRatioY = 0.5 };
            // Registered with a config only and no device factory; the id is the enum name "Cam0",
            // which is also the file name the tiling test finds.
            env.Devices.Register(eCamId.Cam0.ToString(), null, cam);
            VisionEnv.AuroraEnv = env;
            return cam;
        }

        [Fact]
        public void SystemParameterManager_FollowsSettingChangedForTheSystemParameter()
        {
            var env = NewHost(NewDir());
            WeldingCam(env);
            var fov = new FovRecipe { FovInfo = new FovInfo { Name = "FOV1" } };
            // The recipe is static, so the previous one is kept and put back in finally.
            VisionRecipe recipeBefore = RecipeFileManager.Recipe;
            RecipeFileManager.Recipe = new VisionRecipe { FovRecipes = { fov } };
            try
            {
                // Initialize makes SysParam the registered entry, gives the FOV recipe its pixel
                // size of 6.9, and writes the recipe file.
                SystemParameterManager.Initialize(env);
                Assert.Same(env.SettingEntry[CommonSettingIds.SystemParameter], SystemParameterManager.SysParam);
                Assert.Equal(6.9, fov.CalFovRecipe.PixelSize.X);
                Assert.True(File.Exists(RecipeFileManager.FilePath));

                var edited = new SystemParameter { CameraPixelSize = 3.45 };
                // A save from "USER_via_UI" replaces SysParam and sets the FOV pixel size on both
                // axes to the new 3.45.
                env.SettingEntry.Save(CommonSettingIds.SystemParameter, edited, "USER_via_UI");
                Assert.Same(edited, SystemParameterManager.SysParam);
                Assert.Equal((3.45, 3.45), (fov.CalFovRecipe.PixelSize.X, fov.CalFovRecipe.PixelSize.Y));

                // Another sender refreshes the parameter but leaves the vision recipes alone.
                var other = new SystemParameter { CameraPixelSize = 9.0 };
                env.SettingEntry.Save(CommonSettingIds.SystemParameter, other, "SeqScout");
                Assert.Same(other, SystemParameterManager.SysParam);
                // The FOV keeps 3.45 from the earlier save, although SysParam now holds 9.0.
                Assert.Equal(3.45, fov.CalFovRecipe.PixelSize.X);
            }
            finally
            {
                RecipeFileManager.Recipe = recipeBefore;
            }
        }

        [Fact]
        public void FieldScanParams_TilesTheScoutFieldFromCameraConfigAndSystemParameter()
        {
            string dir = NewDir();
            var env = NewHost(dir);
            CamConfig cam = WeldingCam(env);
            var sys = (SystemParameter)env.SettingEntry[CommonSettingIds.SystemParameter];
            sys.CameraPixelSize = 10;
            sys.LensMagnification = 1;
            sys.ScoutField = new TELVINIXSizeF(48, 22);
            // A tile already at row 1, column 4 that is disabled and has PosIdx 9; its flags must
            // carry over to the new tile at that place.
            cam.ChildImage.ChildBufRowCols.Add(new ChildBufRowCol { RowIdx = 1, ColIdx = 4, Enabled = false, PosIdx = 9 });

            var scan = FieldScanParams.GetInstance();
            scan.Initialize(env);

            // A child image is 1000 x 500 px, 10 x 5 mm at 10 um and x1: 48 x 22 mm needs 5 columns and 5 rows.
            Assert.Equal((1000, 500), (scan.GetimageSizeWidthChild(), scan.GetimageSizeHeightChild()));
            // Columns are 48 / 10 = 4.8 and rows 22 / 5 = 4.4, both taken up to 5.
            Assert.Equal((5, 5), (scan.GetrowCount(), scan.GetcolCount()));
            // The calibrated field is whole tiles: 5 x 10 = 50 mm by 5 x 5 = 25 mm.
            Assert.Equal((50f, 25f), (sys.ScoutFieldCal.Width, sys.ScoutFieldCal.Height));
            // The 25 new tiles replace the single tile added above.
            Assert.Equal(25, cam.ChildImage.ChildBufRowCols.Count);
            Assert.Equal((5, 5), (cam.ChildImage.RowCnt, cam.ChildImage.ColCnt));

            ChildBufRowCol first = cam.ChildImage.ChildBufRowCols[0];
            // Positions are tile centres on the 50 x 25 field centred at zero: x = -25 + 5 = -20
            // and y = 12.5 - 2.5 = 10.
            Assert.Equal((-20.0, 10.0), (first.MotorPos.X, first.MotorPos.Y));
            Assert.Equal(new System.Drawing.Rectangle(0, 0, 1000, 500), first.Rect);
            // The second row runs back from the right, and keeps the flags of the tile at its place.
            ChildBufRowCol second = cam.ChildImage.ChildBufRowCols[5];
            // Index 5 is column 4 of row 1: x = -25 + 45 = 20 and y = 12.5 - 7.5 = 5.
            Assert.Equal((4, 1, 20.0, 5.0), (second.ColIdx, second.RowIdx, second.MotorPos.X, second.MotorPos.Y));
            // Pixel origin is column times 1000 and row times 500.
            Assert.Equal(new System.Drawing.Rectangle(4000, 500, 1000, 500), second.Rect);
            Assert.Equal((false, 9), (second.Enabled, second.PosIdx));
            Assert.True(cam.ChildImage.ChildBufRowCols.Where(c => c != second).All(c => c.Enabled));

            // The result is kept: the setting and the camera config are saved.
            var reloaded = NewHost(dir);
            Assert.Equal(25f, ((SystemParameter)reloaded.SettingEntry[CommonSettingIds.SystemParameter]).ScoutFieldCal.Height);
            // The camera config is written under devices, named after the camera id.
            Assert.True(File.Exists(Path.Combine(dir, "devices", "Cam0.json")));
        }

        [Fact]
        public void LaserPowerCalParam_LoadsBothTablesAndInterpolates()
        {
            string dir = NewDir();
            string center = Path.Combine(dir, "center.csv");
            string ring = Path.Combine(dir, "ring.csv");
            // Center: desired 0/500/1000 W maps to calibrated 0/450/950 W and 0/2.5/5 V. Ring:
            // 0/2000 W maps to 0/1800 W and 0/10 V.
            File.WriteAllLines(center, new[] { "Index,DesiredPower,CalibratedPower,MeasuredVoltage", "0,0,0,0", "50,500,450,2.5", "100,1000,950,5" });
            File.WriteAllLines(ring, new[] { "Index,DesiredPower,CalibratedPower,MeasuredVoltage", "0,0,0,0", "100,2000,1800,10" });

            var cal = new LaserPowerCalParam();
            cal.Initialize(center, ring);

            // The static maxima are the top desired power of each table.
            Assert.Equal((1000.0, 2000.0), (LaserPowerCalParam.MaxCenterPower, LaserPowerCalParam.MaxRingPower));
            // 225 W is half of 450 W, the calibrated power at index 50, giving 25 percent. 700 W
            // lies halfway between 450 and 950, giving 75 percent.
            Assert.Equal(25.0, cal.CalibrateWattToPercent(225), 6);
            Assert.Equal(75.0, cal.CalibrateWattToPercent(700), 6);
            Assert.Equal(700.0, cal.CalibratePercentToWatt(75), 6);
            // 250 W desired is half of 500, so the result is half of 450, which is 225.
            Assert.Equal(225, cal.CalibrateWattToWatt(250));
            // 750 W desired lies halfway between 500 and 1000, so the voltage lies halfway between
            // 2.5 V and 5 V.
            Assert.Equal(3.75, cal.CalibrateWattToMeasuredVoltage(750), 6);
            Assert.Equal(1.25, cal.CalibratePercentToMeasuredVoltage(25), 6);
            // Beam 2 reads the ring table; out of range and unknown beams give 0.
            Assert.Equal(900.0, cal.CalibratePercentToWatt(50, 2), 6);
            Assert.Equal(5.0, cal.CalibrateVoltToVolt(50, 2), 6);
            // 2000 W is above the center table's 950 W top, so the result is 0.
            Assert.Equal(0.0, cal.CalibrateWattToPercent(2000));
            Assert.Equal(0.0, cal.CalibrateWattToPercent(100, 3));
        }

        private static void PumpDispatcher(int ms)
        {
            // A nested frame keeps the calling thread's dispatcher running until the timer fires
            // once, so dispatcher-queued work, such as timers started on this thread, runs before
            // the asserts.
            var frame = new DispatcherFrame();
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(ms) };
            timer.Tick += (s, e) => { timer.Stop(); frame.Continue = false; };
            timer.Start();
            Dispatcher.PushFrame(frame);
        }

        public enum Line { A, B }

        [Fact]
        public void History_KeepsNewestCappedAndSavedServiceReloadsItsFile()
        {
            // Keeps at most 3 values per key and pumps every 10 ms.
            var history = new HistoryService<string, int>(maxCount: 3, pumpMs: 10);
            for (int i = 1; i <= 5; i++)
                history.Append("x", i);
            history.Append("y", 7);
            PumpDispatcher(100);
            // Only the newest three of the five values remain, newest first.
            Assert.Equal(new[] { 5, 4, 3 }, history.GetHistory("x").ToArray());
            Assert.Equal(new[] { "x", "y" }, history.Keys.OrderBy(k => k).ToArray());
            history.Dispose();

            string file = Path.Combine(NewDir(), "history.json");
            // Values are stored as "v" plus the number. Each key keeps at most 2, and the file
            // save is debounced by 20 ms.
            var saved = new SavedHistoryService<Line, int, string>(file, v => "v" + v, maxCount: 2, pumpMs: 10, saveDebounceMs: 20);
            saved.Append(Line.A, 1);
            saved.Append(Line.A, 2);
            saved.Append(Line.A, 3);
            saved.Append(Line.B, 9);
            // 200 ms leaves time for the pump and the debounced save.
            PumpDispatcher(200);
            Assert.True(File.Exists(file));
            saved.Dispose();

            // A new service on the same file loads it with no pump arguments. A keeps its newest
            // two, v3 then v2, and B keeps v9.
            var loaded = new SavedHistoryService<Line, int, string>(file, v => "v" + v, maxCount: 2);
            Assert.Equal(new[] { "v3", "v2" }, loaded.GetHistory(Line.A).ToArray());
            Assert.Equal(new[] { "v9" }, loaded.GetHistory(Line.B).ToArray());
            loaded.Dispose();
        }
    }
}
