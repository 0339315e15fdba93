// Stand-in for the vision framework's setting and its keys (VisionCommon.VisionSetting, VisionSettingManager,
// VisionKeys, RecipeUpdater, EquipmentInfoManager): the setting names the cameras and lights by device id and
// the module class that drives each, and how recipes are kept; the host keeps it under VisionSettingKey.
using System.Collections.Generic;
using Aurora.Api;

namespace VisionCommon
{
    public enum eRecipeModelType { Recipe, Model, Ingredient }

    public static class VisionKeys
    {
        public const string VisionSettingKey = "Vision";
        public const string VisionRecipeKey = "VisionRecipe";
        public const string AlignProcSeqKey = "VisionAlignProc";
        public const string ManualGrabFindSeqKey = "VisionManualGrabFind";
        public const string CalSeqKey = "VisionCalibration";
        public const string CalSubSeqKey = "VisionCalibrationSub";
        public const string AutoFocusSeqKey = "VisionAutoFocus";
        public const string CenterTuningSeqKey = "VisionCenterTuning";
        public const string VisionRepeatSeqKey = "VisionRepeat";
        public const string VisionRepeatDynamicSeqKey = "VisionRepeatDynamic";
        public const string AttachInspSeqKey = "VisionAttachInsp";
        public const string BcrInspSeqKey = "VisionBcrInsp";
        public const string PatternExsitInspSeqKey = "VisionPatternExistInsp";
    }

    /// <summary>A vision device the setting names: its device id and the class (by name) that drives it.</summary>
    public class VisionDeviceDef
    {
        public string DeviceId { get; set; }
        public string ClassName { get; set; }
    }

    public class VisionSetting : ISettingItem
    {
        public eRecipeModelType RecipeModelType { get; set; } = eRecipeModelType.Recipe;
        public bool UseRecipeAutoUpdate { get; set; }
        public bool UseCamPattern { get; set; }
        public bool UseProcTest { get; set; }
        public bool UseMainCameraWindow { get; set; }
        public int AlarmBaseCode { get; set; } = 5000;

        /// <summary>The machine's one camera: the coaxial camera on the scanner head (eCamId.Cam0).</summary>
        public List<VisionDeviceDef> Cameras { get; set; } = new List<VisionDeviceDef>
        {
            new VisionDeviceDef { DeviceId = eCamId.Cam0.ToString(), ClassName = "MachineCamera_A" },
        };

        public List<VisionDeviceDef> Lights { get; set; } = new List<VisionDeviceDef>();
    }

    public static class VisionSettingManager
    {
        private static VisionSetting _visionSetting;

        /// <summary>
        /// Reads the registered setting again, and the recipe files when the recipe was not loaded from this
        /// environment; repeating it is harmless: the FOVs and sub-systems the devices were keyed by stay.
        /// </summary>
        public static void Initialize()
        {
            _visionSetting = VisionEnv.AuroraEnv?.SettingEntry[VisionKeys.VisionSettingKey] as VisionSetting ?? new VisionSetting();
            if (!VisionRecipeManager.IsLoadedFrom(VisionEnv.AuroraEnv)) VisionRecipeManager.Reload();
        }

        public static VisionSetting VisionSetting
        {
            get
            {
                if (_visionSetting == null) Initialize();
                return _visionSetting;
            }
        }
    }

    /// <summary>Brings the recipe files of the current type up to date: loads them and writes them back whole.</summary>
    public static class RecipeUpdater
    {
        public static void Run(eRecipeModelType recipeModelType)
        {
            VisionRecipeManager.Reload();
            RecipeFileManager.SaveVisionRecipe();
        }
    }

    /// <summary>The host's equipment info (setting "Equipment"), as the vision adapters read it.</summary>
    public static class EquipmentInfoManager
    {
        private static EquipmentInfo _equipmentInfo;

        public static void Initialize()
        {
            _equipmentInfo = VisionEnv.AuroraEnv?.SettingEntry["Equipment"] as EquipmentInfo ?? new EquipmentInfo();
        }

        /// <summary>The registered equipment info when the host has one, so changes show on the next read.</summary>
        public static EquipmentInfo EquipmentInfo
        {
            get
            {
                if (VisionEnv.AuroraEnv?.SettingEntry["Equipment"] is EquipmentInfo current) return current;
                if (_equipmentInfo == null) Initialize();
                return _equipmentInfo;
            }
        }
    }
}
