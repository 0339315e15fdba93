/*
 * Registers the vision module with the Aurora host: its settings, one recipe, model or ingredient
 * definition, its sequences, devices, menu views and language strings. RegisterSetting stores the
 * host environment in VisionEnv.AuroraEnv, and the recipe menu views built later read it from
 * there. Only the recipe-kind method whose kind matches VisionSetting.RecipeModelType registers
 * anything. RegisterSequences scans the recipes and sets VisionRecipeManager's enabled flags.
 * Those flags choose which sequences are registered, and RegisterViews reads them again to choose
 * submenus, so the submenus match the sequences when RegisterSequences runs first. RegisterDevices
 * fills the EquipAdapter.Instance slots with this module's adapters and then calls the device
 * factories.
 */
using WeldingCommon.Vision;
using WeldingCommon.Vision.Adapter;
using WeldingCommon.Vision.Device;
using Aurora;
using Aurora.Api;
using Aurora.Api.Manager;
using Aurora.View;
using MilCamera;
using MilPattern;
using VisionAligner;
using VisionCalibrator;
using VisionLight;
using VisionSequence.Aligner;
using VisionSequence.Inspector;
using VisionSequence.Pattern;
using VisionSequence.Setup;
using VisionCommon;
using VisionDirector;
using VisionUI.Camera;
using VisionUI.Aligner;
using VisionUI.Inspector;
using VisionUI.Pattern;
using VisionUI.ProcTest;
using VisionUI.Setup;
using VisionUI.RecipeMenu;

namespace WeldingCommon.Vision.Factory
{
    public static class VisionFactory
    {
        /// <summary>
        /// Stores the environment before registering, because the view factories passed by the
        /// three recipe-kind methods read VisionEnv.AuroraEnv when they are invoked.
        /// </summary>
        public static void RegisterSetting(IAuroraEnvironment auroraEnv, Aurora.Api.SettingRegister register)
        {
            VisionEnv.AuroraEnv = auroraEnv;

            // Registers a new default VisionSetting under the setting key and passes null in place
            // of a view factory.
            register(VisionKeys.VisionSettingKey, new VisionSetting(), null);
        }

        public static void RegisterRecipe(Aurora.Api.RecipeRegister register)
        {
            // Loads the settings before VisionSetting is read. Each of the three recipe-kind
            // methods makes this call itself, so each can read settings whichever runs first.
            VisionSettingManager.Initialize();

            VisionSetting visionSetting = VisionSettingManager.VisionSetting;
            // For any other RecipeModelType this method registers nothing and runs no updater.
            if (visionSetting.RecipeModelType == eRecipeModelType.Recipe)
            {
                EquipmentInfoManager.Initialize();

                // The updater runs before the definition is built, so the registered definition is
                // created after any update.
                if (VisionSettingManager.VisionSetting.UseRecipeAutoUpdate)
                {
                    RecipeUpdater.Run(eRecipeModelType.Recipe);
                }

                // The view factory is a lambda, so a new menu view and DataContext are built on
                // each call, using VisionEnv.AuroraEnv as it stands at that moment.
                register(VisionKeys.VisionRecipeKey, VisionRecipeManager.CreateVisionRecipeDef(), (id, item) => new UCVisionRecipeMenuView
                {
                    DataContext = new UCVisionRecipeMenuRecipe(VisionEnv.AuroraEnv, false)
                });
            }
        }

        public static void RegisterModel(Aurora.Api.ModelRegister register)
        {
            VisionSettingManager.Initialize();

            VisionSetting visionSetting = VisionSettingManager.VisionSetting;
            // Same flow as RegisterRecipe, gated on the Model type; this register call takes an
            // extra trailing false argument.
            if (visionSetting.RecipeModelType == eRecipeModelType.Model)
            {
                EquipmentInfoManager.Initialize();

                if (VisionSettingManager.VisionSetting.UseRecipeAutoUpdate)
                {
                    RecipeUpdater.Run(eRecipeModelType.Model);
                }

                register(VisionKeys.VisionRecipeKey, VisionRecipeManager.CreateVisionModelDef(), (id, item) => new UCVisionRecipeMenuView
                {
                    DataContext = new UCVisionRecipeMenuModel(VisionEnv.AuroraEnv, false)
                }, false);
            }
        }

        public static void RegisterIngredient(Aurora.Api.IngredientsRegister register)
        {
            VisionSettingManager.Initialize();

            VisionSetting visionSetting = VisionSettingManager.VisionSetting;
            // Unlike the Recipe and Model paths, the Ingredient path does not run RecipeUpdater.
            if (visionSetting.RecipeModelType == eRecipeModelType.Ingredient)
            {
                EquipmentInfoManager.Initialize();

                register(VisionKeys.VisionRecipeKey, VisionRecipeManager.CreateVisionIngredientDef(), true, (id, item) => new UCVisionRecipeMenuView
                {
                    DataContext = new UCVisionRecipeMenuIngredient(VisionEnv.AuroraEnv, false)
                });
            }
        }

        /// <summary>
        /// Order matters here. Ingredients are activated before anything reads recipes, and
        /// SetSetupRecipeEnabled must run before the flag checks below, because it turns on the
        /// flags that those checks read.
        /// </summary>
        public static void RegisterSequences(IAuroraEnvironment auroraEnv, SequenceRegister register)
        {
            // Ingredient Model의 경우, 불러온 레시피 비동기 처리를 동기 처리로 변경.
            ActivateVisionIngredient(auroraEnv);

            // Register Fundamental Sequences.
            AlignProcSeqManager.RegisterSeq(auroraEnv, register);
            ManualGrabFindSeqManager.RegisterSeq(auroraEnv, register);

            // Set Setup Recipe Enabled.
            SetSetupRecipeEnabled();

            // Register Setup Sequences.
            if (VisionRecipeManager.CalibrationEnabled)
            {
                // Calibration registers a main sequence and a sub-sequence, and each builder
                // receives its own key.
                register(VisionKeys.CalSeqKey, new SetupSeq_Calibration().Builder(VisionKeys.CalSeqKey), null);
                register(VisionKeys.CalSubSeqKey, new SetupSeq_CalSub().Builder(VisionKeys.CalSubSeqKey), null);
            }

            // AutoFocus, CenterTuning and the two repeat sequences are built with parameterless
            // Builder calls, unlike the keyed builders used for calibration.
            if (VisionRecipeManager.AutoFocusEnabled)
            {
                register(VisionKeys.AutoFocusSeqKey, new SetupSeq_AutoFocus().Builder(), null);
            }

            if (VisionRecipeManager.CenterTuningEnabled)
            {
                register(VisionKeys.CenterTuningSeqKey, new SetupSeq_CenterTuning().Builder(), null);
            }

            if (VisionRecipeManager.VisionRepeatEnabled)
            {
                // One flag enables two sequences, a static repeat and a dynamic repeat.
                register(VisionKeys.VisionRepeatSeqKey, new SetupSeq_VisionRepeat().Builder(), null);
                register(VisionKeys.VisionRepeatDynamicSeqKey, new SetupSeq_DynamicRepeat().Builder(), null);
            }

            // Register Inspection Sequences.
            RegisterInspSeqs(auroraEnv, register);
        }

        /// <summary>
        /// Does nothing unless RecipeModelType is Ingredient. Otherwise it calls
        /// ActivateItem("VisionRecipe_Test") on every ingredient name the IngredientsManager lists.
        /// </summary>
        private static void ActivateVisionIngredient(IAuroraEnvironment auroraEnv)
        {
            VisionSetting visionSetting = VisionSettingManager.VisionSetting;
            if (visionSetting.RecipeModelType == eRecipeModelType.Ingredient)
            {
                foreach (var ingredientName in auroraEnv.IngredientsManager.Ingredients())
                {
                    IIngredient ingredient = auroraEnv.IngredientsManager.Ingredient(ingredientName);
                    ingredient.ActivateItem("VisionRecipe_Test");
                }
            }
        }

        /// <summary>
        /// Walks every unit, then each subsystem, then each FOV. A flag is only ever set to true
        /// here and never cleared. For example, if one FOV anywhere has a non-null AutoFocusRecipe,
        /// AutoFocusEnabled becomes true for the whole module.
        /// </summary>
        private static void SetSetupRecipeEnabled()
        {
            foreach (UnitInfo unitInfo in VisionRecipeManager.GetUnitInfos())
            {
                foreach (SubSysInfo subSystemInfo in VisionRecipeManager.GetSubSysInfos(unitInfo))
                {
                    SubSysRecipe subSysRecipe = VisionRecipeManager.GetSubSysRecipe(subSystemInfo);
                    // The !Enabled test only skips the assignment when the flag is already true;
                    // the end state is the same either way.
                    if (subSysRecipe.SubSysSetupRecipe.CalSetupRecipe != null && !VisionRecipeManager.CalibrationEnabled)
                    {
                        VisionRecipeManager.CalibrationEnabled = true;
                    }
                    if (subSysRecipe.SubSysSetupRecipe.CenterTuningRecipe != null && !VisionRecipeManager.CenterTuningEnabled)
                    {
                        VisionRecipeManager.CenterTuningEnabled = true;
                    }
                    if (subSysRecipe.InspRecipe.AttachInspRecipe != null && !VisionRecipeManager.AttachInspEnabled)
                    {
                        VisionRecipeManager.AttachInspEnabled = true;
                    }
                    // FOV-level setup recipes decide autofocus and vision repeat, while the
                    // subsystem level above decides calibration, center tuning and attach
                    // inspection.
                    foreach (FovInfo fovInfo in VisionRecipeManager.GetFovInfos(subSystemInfo))
                    {
                        FovRecipe fovRecipe = VisionRecipeManager.GetFovRecipe(fovInfo);
                        if (fovRecipe.FovSetupRecipe.AutoFocusRecipe != null && !VisionRecipeManager.AutoFocusEnabled)
                        {
                            VisionRecipeManager.AutoFocusEnabled = true;
                        }
                        if (fovRecipe.FovSetupRecipe.VisionRepeatRecipe != null && !VisionRecipeManager.VisionRepeatEnabled)
                        {
                            VisionRecipeManager.VisionRepeatEnabled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Attach inspection follows its flag. Barcode and pattern-exist are decided locally by
        /// scanning every align recipe of every subsystem. If any recipe enables one, that sequence
        /// is registered once, however many recipes enable it.
        /// </summary>
        private static void RegisterInspSeqs(IAuroraEnvironment auroraEnv, SequenceRegister register)
        {
            if (VisionRecipeManager.AttachInspEnabled)
            {
                register(VisionKeys.AttachInspSeqKey, new AttachInspSeq_C2_F4_MV().Builder(VisionKeys.AttachInspSeqKey), null);
            }

            bool bcrEnabled = false;
            bool patternExistEnabled = false;
            foreach (eUnitId unitId in VisionRecipeManager.GetUnitIds())
            {
                foreach (SubSysInfo subSystemInfo in VisionRecipeManager.GetSubSysInfos(unitId))
                {
                    SubSysRecipe subSysRecipe = VisionRecipeManager.GetSubSysRecipe(subSystemInfo);
                    if (subSysRecipe.AlignRecipes.Count > 0)
                    {
                        foreach (AlignRecipe alignRecipe in subSysRecipe.AlignRecipes)
                        {
                            if (alignRecipe.InspParams.BarcodeEnabled)
                            {
                                bcrEnabled = true;
                            }
                            if (alignRecipe.InspParams.PatternExistEnabled)
                            {
                                patternExistEnabled = true;
                            }
                        }
                    }
                }
            }
            // The registrations happen after the full scan, so each key is registered at most once
            // per call.
            if (bcrEnabled)
            {
                register(VisionKeys.BcrInspSeqKey, new InspSeq_BCR().Builder(VisionKeys.BcrInspSeqKey), null);
            }
            if (patternExistEnabled)
            {
                register(VisionKeys.PatternExsitInspSeqKey, new InspSeq_PatternExist().Builder(VisionKeys.PatternExsitInspSeqKey), null);
            }
        }

        /// <summary>
        /// Adapters are installed before any factory runs. Only the light and camera factories
        /// receive the registry; the other factories register without it.
        /// </summary>
        public static void RegisterDevices(IDeviceRegistry registry)
        {
            RegisterEquipAdapters();
            RegisterEquipSeqAdapters();

            LightFactory.Register(registry);
            CameraFactory.Register(registry);

            CalibratorFactory.Register();
            CoordConverterFactory.Register();

            AlignerFactory.Register();

            FovPatternAgentFactory.Register();
            // The same UseCamPattern setting also gates the CamPattern submenu in RegisterViews.
            if (VisionSettingManager.VisionSetting.UseCamPattern)
            {
                CamPatternAgentFactory.Register();
            }
            MotionDirectorFactory.Register();

            // 경고 팝업창 사용자 선택시 제어버튼(Enable/Disable) 목록
            ForceOkHandlerFactory.Register();

        }

        /// <summary>
        /// Called from RegisterDevices, after the other equipment adapters.
        /// </summary>
        private static void RegisterEquipSeqAdapters()
        {
            // Installs this module's sequence manager into the shared EquipAdapter singleton.
            EquipAdapter.Instance.MachineSeqManager = new WeldingCommon.Vision.Device.EquipSeqManager();
        }

        /// <summary>
        /// Each call replaces every listed EquipAdapter.Instance slot with a new object, so calling
        /// it again discards the earlier instances.
        /// </summary>
        private static void RegisterEquipAdapters()
        {
            EquipAdapter.Instance.EquipMode = new WeldingCommon.Vision.Adapter.EquipMode();
            EquipAdapter.Instance.EquipTrigger = new WeldingCommon.Vision.Adapter.EquipTrigger();

            EquipAdapter.Instance.VisionSetup = new WeldingCommon.Vision.Device.VisionSetup();
            EquipAdapter.Instance.VisionAlarm = new WeldingCommon.Vision.Adapter.VisionAlarm();

            EquipAdapter.Instance.TeachingMotionManager = new WeldingCommon.Vision.Adapter.TeachingMotionManager();
            EquipAdapter.Instance.AlignMotionManager = new WeldingCommon.Vision.Device.AlignMotionManager();
            EquipAdapter.Instance.PositionManager = new WeldingCommon.Vision.Device.EquipPositionManager();
            EquipAdapter.Instance.MachinePatternManager = new WeldingCommon.Vision.Device.PatternManager();
        }

        /// <summary>
        /// Builds a single "Vision" main menu. Submenus are added in code order: CamPattern if
        /// enabled, Pattern, Calibration, Align, BCR, AutoFocus, CenterTuning, VisionRepeat,
        /// AttachInsp, ProcTest, MainCamWindow. The menu is registered once at the end.
        /// </summary>
        public static void RegisterViews(IViewManager manager)
        {
            var vision = new MainMenu("Vision", MenuIcon.GetMenuIcon(eMenuIcon.Vision));

            if(VisionSettingManager.VisionSetting.UseCamPattern)
                vision.AddSubMenu(ViewIds.CamPattern, new SubMenuCamPatternRegistrationView());

            vision.AddSubMenu(ViewIds.Pattern, new SubMenuFovPatternRegistrationView());

            if (VisionRecipeManager.CalibrationEnabled)
            {
                vision.AddSubMenu(ViewIds.Calibration, new SubMenuCalView());
            }

            vision.AddSubMenu(ViewIds.Align, new SubMenuAlignView());

            AddInspSubMenus(vision);

            if (VisionRecipeManager.AutoFocusEnabled)
            {
                vision.AddSubMenu(ViewIds.AutoFocus, new SubMenuAutoFocusView());
            }

            if (VisionRecipeManager.CenterTuningEnabled)
            {
                vision.AddSubMenu(ViewIds.CenterTuning, new SubMenuCenterTuningView());
            }

            if (VisionRecipeManager.VisionRepeatEnabled)
            {
                vision.AddSubMenu(ViewIds.VisionRepeat, new SubMenuVisionRepeatView());
            }

            if (VisionRecipeManager.AttachInspEnabled)
            {
                vision.AddSubMenu(ViewIds.AttachInsp, new SubMenuAttachInspView());
            }

            if (VisionSettingManager.VisionSetting.UseProcTest)
            {
                vision.AddSubMenu(ViewIds.ProcTest, new SubMenuProcTestView());
            }

            if (VisionSettingManager.VisionSetting.UseMainCameraWindow)
            {
                vision.AddSubMenu(ViewIds.MainCamWindow, new SubMenuMainCamWindow());
                // Besides adding the submenu, this opens the main camera window immediately,
                // during view registration.
                CameraUcManager.Instance.ShowMainCameraViewWindow();
            }

            manager.RegisterMainMenu(vision);
        }

        /// <summary>
        /// Repeats the barcode scan from RegisterInspSeqs. With unchanged recipes, the BCR log
        /// submenu therefore appears whenever the BCR sequence was registered. Pattern-exist
        /// inspection gets no submenu.
        /// </summary>
        private static void AddInspSubMenus(MainMenu vision)
        {
            bool bcrEnabled = false;
            foreach (eUnitId unitId in VisionRecipeManager.GetUnitIds())
            {
                foreach (SubSysInfo subSystemInfo in VisionRecipeManager.GetSubSysInfos(unitId))
                {
                    SubSysRecipe subSysRecipe = VisionRecipeManager.GetSubSysRecipe(subSystemInfo);
                    if (subSysRecipe.AlignRecipes.Count > 0)
                    {
                        foreach (AlignRecipe alignRecipe in subSysRecipe.AlignRecipes)
                        {
                            if (alignRecipe.InspParams.BarcodeEnabled)
                            {
                                bcrEnabled = true;
                            }
                        }
                    }
                }
            }
            if (bcrEnabled)
            {
                vision.AddSubMenu(ViewIds.BCR, new SubMenuBcrLogView());
            }
        }

        public static void RegisterLanguageResource(LangResourceRegister register)
        {
            // Registers the StrTokens resource type so the host can resolve the module's UI
            // strings.
            register(typeof(VisionCommonUI.Resources.StrTokens));
        }

        /// <summary>
        /// Submenu identifiers used when adding views to the Vision menu; each value equals its
        /// field name.
        /// </summary>
        public class ViewIds
        {
            public const string Vision = "Vision";
            public const string Pattern = "Pattern";
            public const string CamPattern = "CamPattern";
            public const string Calibration = "Calibration";
            public const string Align = "Align";
            public const string AutoFocus = "AutoFocus";
            public const string CenterTuning = "CenterTuning";
            public const string VisionRepeat = "VisionRepeat";
            public const string AttachInsp = "AttachInsp";
            public const string ProcTest = "ProcTest";
            public const string BCR = "BCR";
            public const string MainCamWindow = "MainCamWindow";
            public const string RecipeSetting = "RecipeSetting";
        }
    }
}
