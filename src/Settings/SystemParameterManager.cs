/*
 * Keeps a static copy of the SystemParameterTELVINIX setting in step with the environment and
 * copies its camera pixel size into the active vision recipes. Initialize stores the environment,
 * subscribes to change events for that entry, loads the value once and sets up FieldScanParams.
 * Each change event reloads SysParam; only loads from "Init" or "USER_via_UI" also rewrite and
 * save the FOV recipes.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Windows;

namespace WeldingCommon.Settings
{
    public class SystemParameterManager
    {
        /// <summary>
        /// Makes Initialize run its setup only once; a later call ignores the environment passed to
        /// it.
        /// </summary>
        private static bool _IsInitialized = false;
        private static Aurora.IAuroraEnvironment _auroraEnv { get; set; }
        public static SystemParameter SysParam { get; set; }

        public static void Initialize(Aurora.IAuroraEnvironment aurora)
        {
            if (_IsInitialized == false)
            {
                _auroraEnv = aurora;

                // Only change events for the "SystemParameterTELVINIX" entry are passed on, and the
                // sender name goes to UpdateSystemParameter so it can tell user edits apart.
                _auroraEnv.EventObservable.AsObservable("AURORA_SYS_SETTING_CHANGED")
                    .Where(msg => (string)msg.Param == "SystemParameterTELVINIX")
                    .Select(msg => (msg.From))
                    .Subscribe(UpdateSystemParameter);

                // Loads SysParam at once instead of waiting for the first change event, and passes
                // "Init" so the recipes are updated too.
                UpdateSystemParameter("Init");

                WeldingCommon.Data.FieldScanParams.GetInstance().Initialize(_auroraEnv);
                _IsInitialized = true;
            }
        }

        private static void UpdateSystemParameter(string from)
        {
            // The as cast gives null for an entry of another type, and the recipe update reads
            // SysParam, so the entry must be a SystemParameter.
            SysParam = _auroraEnv.SettingEntry["SystemParameterTELVINIX"] as SystemParameter;

            // A change from any other sender only refreshes SysParam and leaves the recipes as
            // they are.
            if (from == "Init" || from == "USER_via_UI")
            {
                UpdateVisionRecipeFromSystemParameter();
            }
        }

        private static void UpdateVisionRecipeFromSystemParameter()
        {
            List<VisionCommon.FovInfo> fovInfos = VisionCommon.VisionRecipeManager.GetFovInfos();
            // With no FOV info, a warning box is shown and nothing is saved.
            if (fovInfos == null || fovInfos.Count == 0)
            {
                ShowWarning("현재 Active된 Recipe의 Vision Recipe를 확인 해 주세요");
                return;
            }

            List<VisionCommon.FovRecipe> fovRecipes = VisionCommon.VisionRecipeManager.GetFovRecipes(fovInfos);
            // A null recipe list returns without a warning.
            if (fovRecipes == null)
                return;
            foreach(var fov in fovRecipes)
            {
                // The one pixel size is applied to both axes, so 0.005 becomes X 0.005 and Y
                // 0.005.
                fov.CalFovRecipe.PixelSize.X = SysParam.CameraPixelSize;
                fov.CalFovRecipe.PixelSize.Y = SysParam.CameraPixelSize;
            }
            // One save after every recipe in the list has been changed.
            VisionCommon.RecipeFileManager.SaveVisionRecipe();
        }

        // Kept apart so that the update also runs where WPF is missing (Mono compiles a whole method at its first call).
        private static void ShowWarning(string message)
        {
            MessageBox.Show(message);
        }
    }
}
