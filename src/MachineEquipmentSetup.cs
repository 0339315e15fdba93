using Aurora;
using Aurora.Api;
using Aurora.Api.Manager;
using Aurora.View;
using AuroraCellTracker;
using AuroraIO;
using AuroraLaser;
using AuroraLaserScanner;
using AuroraLBAD;
using AuroraMotionBoard.Ajin;
using AuroraOCT;
using AuroraPLC;
using WeldingCommon.Alarm;
using WeldingCommon.Devices;
using WeldingCommon.Devices.Laser;
using WeldingCommon.Models;
using WeldingCommon.Sequences;
using WeldingCommon.Settings;
using WeldingCommon.Views;
using WeldingCommon.Vision.Factory;

namespace WeldingCommon
{
    /// <summary>
    /// The machine's setup, the class the host creates. To what the common hooks do it adds what the
    /// module's code looks up and nothing else registers or starts: the devices fetched by id, the alarm
    /// manager, the sequences under their ids, the vision views and the module's screens, and the monitor
    /// sequences that SequenceSetting switches on.
    /// </summary>
    public class MachineEquipmentSetup : CommonEquipmentSetup
    {
        private readonly MachineSequenceManager _SequenceManager = new MachineSequenceManager();

        /// <summary>
        /// Registers, before the common devices, the devices the module fetches by id that the common
        /// hook does not register: the PLC, the prismatic scanner's I/O board, the laser, the LBAD, the
        /// OCT, the cell tracker and the single-axis window's motors.
        /// </summary>
        public override void RegisterDevices(IDeviceRegistry registry)
        {
            bool isSimul = ApplicationExt.IsSimulation;

            registry
                .Register(CommonDeviceIds.PLCDevice,
                    () => new CommonPLCController(CommonDeviceIds.PLCDevice, ePLCNetType.PLC_MELSEC_NET, isSimul, PLCMMapFileType.MMAP_FILE_TYPE_CSV, AuroraEnv),
                    new PLCConfig())
                .Register(CommonDeviceIds.IODevice,
                    () => new PAIX_PrismaticScanner(AuroraEnv, CommonDeviceIds.IODevice, isSimul),
                    new IOConfig())
                .Register(CommonDeviceIds.Laser, () => new AuroraLaser.Laser(CommonDeviceIds.Laser, isSimul), new LaserConfig())
                .Register(CommonDeviceIds.LBAD, () => new LBAD(CommonDeviceIds.LBAD, isSimul), new LBADConfig())
                .Register(CommonDeviceIds.OCT, () => new OCT(CommonDeviceIds.OCT, isSimul), new OCTConfig())
                .Register(CommonDeviceIds.CellTracker, () => new CellTracker(CommonDeviceIds.CellTracker, isSimul), new CellTrackerConfig())
                .Register("Welding Y1", () => new AJINMotor("Welding Y1", isSimul), new AJINMotorConfig())
                .Register("Welding Z", () => new AJINMotor("Welding Z", isSimul), new AJINMotorConfig());

            base.RegisterDevices(registry);

            // After the devices are registered, so that it finds the "PLC", and before any of them
            // is activated or any sequence runs, so that every alarm raised has its manager.
            AlarmManager.Init(AuroraEnv);
        }

        /// <summary>
        /// Each model holds its equipment-specific item, which the model editor edits and the
        /// teaching run reads.
        /// </summary>
        public override void RegisterModels(ModelRegister register)
        {
            base.RegisterModels(register);
            register.Invoke(CommonModelIds.EquipmentSpecificModel, new EquipmentSpecificModel(), null, false);
        }

        public override void RegisterSequences(SequenceRegister register)
        {
            base.RegisterSequences(register);
            _SequenceManager.Register(AuroraEnv, register);
            register.Invoke(nameof(SeqManualRunRCC), new SeqManualRunRCC().Builder(), null);
            register.Invoke(CommonSequenceIds.PLCMonitor, PLCMonitor.Builder(), null);
            register.Invoke(CommonSequenceIds.AlarmMonitor, AlarmMonitoring.Builder(), null);
        }

        public override void RegisterViews(IViewManager manager)
        {
            // The styles are merged first: the screens created after them use them.
            base.RegisterViews(manager);
            VisionFactory.RegisterViews(manager);

            // Scanner operation and the model finder (Manual), teaching and the model editor (Recipe), the auto page.
            ScannerConfig scannerConfig = AuroraEnv.DeviceManager.GetDeviceConfig(CommonDeviceIds.Scanner) as ScannerConfig;
            var manual = new MainMenu(CommonViewIds.Manual, MenuIcon.GetMenuIcon(eMenuIcon.Manual));
            manual.AddSubMenu(CommonViewIds.ScannerOperation, new UCManualScannerOperation(new UCManualScannerOperationViewModel(AuroraEnv, CommonDeviceIds.Scanner, scannerConfig?.UseMarkingOnTheFly ?? false)));
            manual.AddSubMenu(CommonViewIds.ModelFinder, new Views.Manual.UCManualModelFinder(new Views.Manual.UCManualModelFinderViewModel(AuroraEnv)));
            manager.RegisterMainMenu(manual);
            var recipe = new MainMenu(CommonViewIds.Recipe, MenuIcon.GetMenuIcon(eMenuIcon.Recipe));
            recipe.AddSubMenu(CommonViewIds.Teaching, new UCScannerObjectTeaching(AuroraEnv));
            recipe.AddSubMenu(CommonViewIds.ModelEditor, new UCModelEditor(new UCModelEditorViewModel(AuroraEnv), UCModelEditor.CreateEquipmentSpecificEditor));
            manager.RegisterMainMenu(recipe);
            var autoRun = new MainMenu(CommonViewIds.AutoRun, MenuIcon.GetMenuIcon(eMenuIcon.Manual));
            autoRun.AddSubMenu(CommonViewIds.AutoRun, new UCCommonAutoRun { DataContext = new UCCommonAutoRunViewModel(AuroraEnv, CommonSequenceIds.SeqAutoRun) });
            manager.RegisterMainMenu(autoRun);

            // LBAD, device and sequence tests, the IO information panel and the single-axis button. The sequence test
            // reads the teaching page's canvas, so it comes after the teaching screen is made.
            var device = new MainMenu(CommonViewIds.Device, null);
            device.AddSubMenu(CommonViewIds.LBAD, new Views.UCLBADDevice(AuroraEnv, CommonDeviceIds.LBAD, CommonDeviceIds.IODevice));
            device.AddSubMenu(CommonViewIds.TestDevice, new Views.UCTestDevice(new Views.UCTestDeviceViewModel(AuroraEnv)));
            device.AddSubMenu(CommonViewIds.TestSequence, new Views.UCTestSequence(new Views.UCTestSequenceViewModel(AuroraEnv)));
            device.AddSubMenu(CommonViewIds.IOInterfaceView, new Views.UCInformationPanelView { DataContext = new Views.UCInformationPanelViewModel(AuroraEnv, CommonDeviceIds.IODevice) });
            device.AddSubMenu(nameof(Views.WDSingleAxisControl), new Views.UCManualMotionButton(AuroraEnv));
            manager.RegisterMainMenu(device);
            var history = new MainMenu(CommonViewIds.History, null);
            history.AddSubMenu(CommonViewIds.RecipeChangeHistory, new Views.Recipes.History.UCRecipeChangeHistory { DataContext = new Views.Recipes.History.UCRecipeChangeHistoryViewModel(AuroraEnv) });
            manager.RegisterMainMenu(history);

            // Scanner calibration, camera pixel resolution, laser power calibration and profiles, RCC.
            var calibration = new MainMenu(CommonViewIds.Calibration, MenuIcon.GetMenuIcon(eMenuIcon.Setting));
            calibration.AddSubMenu(CommonViewIds.VisionLaserCal, new Views.UCScannerCalibration(new Views.UCScannerCalibrationViewModel(AuroraEnv)));
            calibration.AddSubMenu(CommonViewIds.PixelResolution, new Views.UCCameraPixelResolution(new Views.UCCameraPixelResolutionViewModel(AuroraEnv)));
            calibration.AddSubMenu(CommonViewIds.Power, new Views.UCPowerCalibration(AuroraEnv));
            calibration.AddSubMenu(CommonViewIds.PowerCalProfile, new Views.UCPowerProfile(AuroraEnv, CommonDeviceIds.Laser));
            calibration.AddSubMenu(CommonViewIds.ConvEdgeObject, new Views.UCConvEdgeObject(AuroraEnv));
            manager.RegisterMainMenu(calibration);
        }

        /// <summary>
        /// After boot, starts the monitor sequences that the "Sequence" setting switches on.
        /// </summary>
        public override void OnStartUp()
        {
            base.OnStartUp();

            SequenceSetting sequenceSetting = AuroraEnv.SettingEntry[CommonSettingIds.Sequence] as SequenceSetting;
            if (sequenceSetting.PlcMonitor)
                AuroraEnv.SequenceEntry[CommonSequenceIds.PLCMonitor].Start(null);
            if (sequenceSetting.AlarmMonitor)
                AuroraEnv.SequenceEntry[CommonSequenceIds.AlarmMonitor].Start(null);
        }

        /// <summary>
        /// Stops the monitor sequences before the devices they watch are deactivated.
        /// </summary>
        public override void OnShutDown()
        {
            AuroraEnv.SequenceEntry[CommonSequenceIds.PLCMonitor].Stop();
            AuroraEnv.SequenceEntry[CommonSequenceIds.AlarmMonitor].Stop();
            base.OnShutDown();
        }
    }
}
