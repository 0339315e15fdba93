/*
 * These xUnit tests drive the vision module through VisionFactory's hooks in host order and check
 * what each hook leaves in the environment, the static managers and the EquipAdapter singleton.
 * Each test starts with NewEnv, which writes a serialized setting and a recipe from Recipe into a
 * fresh temp folder, builds an AuroraEnvironment on it and reloads the static vision managers.
 * Tests then call RegisterDevices before RegisterSequences. Assertions check resolved class names,
 * registered sequence ids, align results, alarm codes and scanner commands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aurora;
using Aurora.Api;
using Aurora.Api.Devices;
using AuroraLaserScanner;
using Matrox.MatroxImagingLibrary;
using MilPattern;
using Newtonsoft.Json;
using VisionAligner;
using VisionCommon;
using WeldingCommon.Vision.Factory;
using Xunit;

namespace WeldingCommon.Tests
{
    /// <summary>The vision framework's state is static (VisionEnv, recipes, adapters), so these run apart from the others.</summary>
    [CollectionDefinition("Vision", DisableParallelization = true)]
    public class VisionCollection { }

    /// <summary>The vision module as the setup's hooks call VisionFactory, on a vision setting and recipe each test writes.</summary>
    [Collection("Vision")]
    public class VisionTests
    {
        /// <summary>
        /// A GUID-named folder per call keeps each test's setting and recipe files apart. The
        /// setting file sits at the root under VisionSettingKey, and the recipe file sits under a
        /// vision subfolder.
        /// </summary>
        private static AuroraEnvironment NewEnv(VisionSetting setting, VisionRecipe recipe)
        {
            string folder = Path.Combine(Path.GetTempPath(), "vision-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "vision"));
            File.WriteAllText(Path.Combine(folder, VisionKeys.VisionSettingKey + ".json"), JsonConvert.SerializeObject(setting));
            File.WriteAllText(Path.Combine(folder, "vision", "VisionRecipe.json"), JsonConvert.SerializeObject(recipe));
            var env = new AuroraEnvironment(folder);
            // This resets a static path that an earlier test may have set, before the managers
            // below load.
            RecipeFileManager.FilePath = null;
            // The Scanner registered here is the device that the adapter test later activates and
            // pulses.
            env.Devices.Register("Scanner", () => new Scanner("Scanner", true), new ScannerConfig());

            // The host's order: settings, then devices.
            VisionFactory.RegisterSetting(env, env.Settings.Registrar);
            // These managers run only after the setting is registered, so they reload state for
            // this environment and not an earlier one.
            VisionSettingManager.Initialize();
            VisionRecipeManager.Reload();
            return env;
        }

        /// <summary>
        /// Builds one BOTTOM/BOTTOM_CAM1 subsystem holding the given align recipes, plus a single
        /// FOV1 on that subsystem bound to Cam0. With no arguments the subsystem has no align
        /// recipes, but the FOV is still there.
        /// </summary>
        internal static VisionRecipe Recipe(params AlignRecipe[] alignRecipes)
        {
            var subSys = new SubSysRecipe { SubSysInfo = new SubSysInfo { UnitId = eUnitId.BOTTOM, SubSysId = eSubSysId.BOTTOM_CAM1 } };
            subSys.AlignRecipes.AddRange(alignRecipes);
            var recipe = new VisionRecipe();
            recipe.SubSysRecipes.Add(subSys);
            recipe.FovRecipes.Add(new FovRecipe { FovInfo = new FovInfo { Name = "FOV1", UnitId = eUnitId.BOTTOM, SubSysId = eSubSysId.BOTTOM_CAM1, CamId = "Cam0" } });
            return recipe;
        }

        [Fact]
        public void Registration_FollowsTheSettingAndRecipe()
        {
            var setting = new VisionSetting
            {
                RecipeModelType = eRecipeModelType.Model,
                Cameras = new List<VisionDeviceDef> { new VisionDeviceDef { DeviceId = "Cam0", ClassName = "MachineCamera_A" } },
                Lights = new List<VisionDeviceDef> { new VisionDeviceDef { DeviceId = "Light0", ClassName = "MachineLight_B" } },
            };
            // The align recipe enables barcode inspection, and the lines below add calibration and
            // autofocus setup recipes.
            VisionRecipe recipe = Recipe(new AlignRecipe { AlignId = "A1", AlignerName = "MachineAlign_A", InspParams = new InspParams { BarcodeEnabled = true } });
            recipe.SubSysRecipes[0].SubSysSetupRecipe.CalSetupRecipe = new CalSetupRecipe();
            recipe.FovRecipes[0].FovSetupRecipe.AutoFocusRecipe = new AutoFocusRecipe();
            AuroraEnvironment env = NewEnv(setting, recipe);
            // These flags are set after NewEnv has loaded the recipe. With them all false, the
            // recipe and ingredient hooks are expected to register nothing.
            VisionRecipeManager.CalibrationEnabled = VisionRecipeManager.AutoFocusEnabled = VisionRecipeManager.CenterTuningEnabled = false;
            VisionRecipeManager.VisionRepeatEnabled = VisionRecipeManager.AttachInspEnabled = false;

            // Reading the setting back through SettingEntry confirms it survived the JSON file
            // round trip.
            Assert.Equal(eRecipeModelType.Model, ((VisionSetting)env.SettingEntry[VisionKeys.VisionSettingKey]).RecipeModelType);

            var registrations = new Registrations();
            VisionFactory.RegisterRecipe(registrations.RecipeRegister);
            VisionFactory.RegisterModel(registrations.ModelRegister);
            VisionFactory.RegisterIngredient(registrations.IngredientsRegister);
            Assert.Empty(registrations.Recipes);
            Assert.Empty(registrations.Ingredients);
            Assert.IsType<VisionRecipeDef>(registrations.Models[VisionKeys.VisionRecipeKey]);

            VisionFactory.RegisterDevices(env.Devices);
            // Device classes are resolved from each ClassName in the setting.
            Assert.Equal("WeldingCommon.Vision.Camera.MachineCamera_A", env.DeviceManager["Cam0"].GetType().FullName);
            Assert.Equal("WeldingCommon.Vision.Light.MachineLight_B", env.DeviceManager["Light0"].GetType().FullName);
            Assert.IsType<CamConfig>(env.DeviceManager.GetDeviceConfig("Cam0"));
            // Registering devices also installs an align adapter for the recipe's subsystem on the
            // EquipAdapter singleton.
            Assert.IsType<WeldingCommon.Vision.Device.MainAlignSeqAdapter>(EquipAdapter.Instance.MachineSeqManager.GetAdapter(VisionRecipeManager.GetSubSysInfo(eUnitId.BOTTOM, eSubSysId.BOTTOM_CAM1)));

            VisionFactory.RegisterSequences(env, env.Sequences.Registrar);
            // The ids are compared as an ordered array, so registration order is part of the
            // check.
            Assert.Equal(new[] { VisionKeys.AlignProcSeqKey, VisionKeys.ManualGrabFindSeqKey, VisionKeys.CalSeqKey, VisionKeys.CalSubSeqKey, VisionKeys.AutoFocusSeqKey, VisionKeys.BcrInspSeqKey },
                env.Sequences.Ids.ToArray());
        }

        [Fact]
        public void Camera_ActivationStopsAtTheMilLicenceCheck()
        {
            AuroraEnvironment env = NewEnv(new VisionSetting(), Recipe());
            VisionFactory.RegisterDevices(env.Devices);
            var camera = (CameraBase)env.DeviceManager["Cam0"];
            // The count is taken before Activate so that the check below is a before-and-after
            // comparison.
            int digitizers = MIL.AllocatedDigitizerCount;

            // The MIL system is allocated first; without a licence no digitizer or buffer follows.
            Assert.NotEqual(0, camera.Activate());
            // A nonzero Activate result leaves the camera disconnected.
            Assert.False(camera.IsConnected());
            Assert.Equal(digitizers, MIL.AllocatedDigitizerCount);
        }

        [Fact]
        public void PatternsAndAligners_AreCreatedByNameAndAnAlignRunGoesThroughThem()
        {
            // Both patterns are on FOV1 but use different classes, and both align recipes below
            // share them.
            var patterns = new List<PatternInfo>
            {
                new PatternInfo { PatternId = "P1", PatternClass = "MachinePattern_A", FovId = "FOV1" },
                new PatternInfo { PatternId = "P2", PatternClass = "MachinePattern_C", FovId = "FOV1" },
            };
            var refPoints = new List<DoublePoint> { new DoublePoint(0, 0), new DoublePoint(10, 0) };
            AuroraEnvironment env = NewEnv(new VisionSetting(), Recipe(
                new AlignRecipe { AlignId = "A1", AlignerName = "MachineAlign_A", AlignType = eAlignType.XYT, Patterns = patterns, RefPoints = refPoints },
                new AlignRecipe { AlignId = "B1", AlignerName = "MachineAlign_B", AlignType = eAlignType.T, Patterns = patterns, RefPoints = refPoints }));
            VisionFactory.RegisterDevices(env.Devices);
            VisionFactory.RegisterSequences(env, env.Sequences.Registrar);

            // The agent for the only FOV picks each finder's class from the pattern's
            // PatternClass.
            MilPattern.FovPatternAgent agent = FovPatternAgentFactory.GetAgent(VisionRecipeManager.GetFovInfos()[0]);
            Assert.Equal("WeldingCommon.Vision.Pattern.MachinePattern_A", agent.GetPatternFinder(patterns[0]).GetType().FullName);
            Assert.Equal("WeldingCommon.Vision.Pattern.MachinePattern_C", agent.GetPatternFinder(patterns[1]).GetType().FullName);
            Assert.Equal("WeldingCommon.Vision.Aligner.MachineAlign_A", AlignerFactory.GetAligner("A1").GetType().FullName);
            // MachineAlign_B resolves to a class outside the WeldingCommon namespace, and the full
            // name pins that.
            Assert.Equal("LorvoRix.Vision.Aligner.MachineAlign_B", AlignerFactory.GetAligner("B1").GetType().FullName);

            // Run returns a result whose Param holds the AlignDelta. Angles are rounded to six
            // places so that floating error in the degree value does not fail the comparison.
            var xyt = (AlignDelta)env.Sequences.Get(VisionKeys.AlignProcSeqKey).Run("A1").Param;
            Assert.Equal((4.0, 5.0, 6.0), (xyt.Translation.X, xyt.Translation.Y, Math.Round(xyt.T.Degree, 6)));
            var t = (AlignDelta)env.Sequences.Get(VisionKeys.AlignProcSeqKey).Run("B1").Param;
            // The T-type aligner is checked only for its angle.
            Assert.Equal(3.0, Math.Round(t.T.Degree, 6));
        }

        [Fact]
        public void Adapters_AnswerModeTriggerAlarmAndMotion()
        {
            // Alarm codes are raised as this base plus the alarm's code, so AlignFail is expected
            // to appear as 5003.
            AuroraEnvironment env = NewEnv(new VisionSetting { AlarmBaseCode = 5000 }, Recipe());
            var equipment = new EquipmentInfo { SimulationMode = true, SequenceMode = SequenceMode.DryRun };
            // The equipment object is registered by reference, so changing its SequenceMode below
            // changes the mode answers without registering it again.
            env.Settings.Register("Equipment", equipment, null);
            var scanner = (Scanner)env.DeviceManager["Scanner"];
            // The scanner is activated before devices register, so the trigger and motion adapters
            // find a live device.
            Assert.Equal(0, scanner.Activate());
            VisionFactory.RegisterDevices(env.Devices);
            EquipAdapter adapters = EquipAdapter.Instance;

            Assert.True(adapters.EquipMode.IsSimulMode());
            Assert.True(adapters.EquipMode.IsDryrunMode() && adapters.EquipMode.IsDryrunOrTransferMode());
            Assert.False(adapters.EquipMode.IsTransferMode() || adapters.EquipMode.IsNotDryrunAndTransferMode());
            equipment.SequenceMode = SequenceMode.Normal;
            Assert.True(adapters.EquipMode.IsNotDryrunAndTransferMode());

            // Before SetTrigger there is no scanner to pulse.
            Assert.Equal(-1000000, new WeldingCommon.Vision.Adapter.EquipTrigger().TriggerOn());
            Assert.Equal(0, adapters.EquipTrigger.SetTrigger());
            Assert.Equal(0, adapters.EquipTrigger.TriggerOn());
            Assert.Equal(0, adapters.EquipTrigger.TriggerOff());
            // Immediate records the commands sent: one pin-out high for TriggerOn and one low for
            // TriggerOff.
            Assert.Equal(new[] { "SetLaserPinOut(1)", "SetLaserPinOut(0)" }, scanner.Immediate.Select(c => c.ToString()).ToArray());

            Assert.Equal(0, adapters.VisionAlarm.SetAlarm(eVisionAlarmCode.AlignFail));
            Assert.Contains(5003, env.Alarms.GetCurrentAlarmCodes());
            // Raising the same alarm again while it is still active is rejected with the failure
            // code.
            Assert.Equal(-1000000, adapters.VisionAlarm.SetAlarm(eVisionAlarmCode.AlignFail));

            IMotion motion = adapters.TeachingMotionManager.GetMotion(VisionRecipeManager.GetFovInfos()[0]);
            Assert.Equal(0, motion.AbsMove(new Position { X = 10, Y = 20 }));
            Assert.Equal(0, motion.RelMove(new Position { X = 1, Y = 2 }));
            Position position = motion.GetPosition();
            // The absolute move to (10, 20) plus the relative move of (1, 2) gives (11, 22).
            Assert.Equal((11.0, 22.0), (position.X, position.Y));
            scanner.Deactivate();
            // With the scanner deactivated, motion fails with its own error code instead of zero.
            Assert.Equal(-1007000, motion.RelMove(new Position { X = 1, Y = 2 }));
        }
    }
}
