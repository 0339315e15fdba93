/*
 * Base setup that the Aurora environment drives through registration hooks and lifecycle
 * callbacks; its virtual members are there for a machine-specific setup to override.
 * RegisterSettings stores settings objects under string keys. RegisterDevices reads
 * "SystemParameterTELVINIX" and "Sequence" back from AuroraEnv.SettingEntry while it builds device
 * factories and configuration views, so those settings must already be registered when it runs.
 * Models, recipes, sequences, ingredients and language resources are handed on to VisionFactory.
 * At startup, OnStartUp gives AuroraEnv to Status, publishes BOOT_COMPLETED and starts logging
 * system events; ActivateDevices brings up auto-activated devices on a worker thread, and
 * OnShutDown deactivates every registered device. AuroraEnv must be assigned before these hooks
 * run, because nearly all of them dereference it without a null check.
 */
using Aurora;
using Aurora.Api;
using Aurora.Api.Manager;
using Aurora.View;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VisionCommon;
using WeldingCommon.CustomControl;
using WeldingCommon.Settings;
using WeldingCommon.Utils;
using WeldingCommon.Vision;
using WeldingCommon.Vision.Factory;
using WeldingCommon.Views.DoorInterlock;
namespace WeldingCommon
{
    /// <summary>
    /// Because the class is abstract, the environment works with a derived setup. Most hooks are
    /// virtual, but CanShutDown, ActivateDevices and the ingredient, language-resource and shortcut
    /// registrations are not, so a derived class keeps their behaviour as written here.
    /// </summary>
    public abstract class CommonEquipmentSetup
    {

        // ,----------.
        //  | Attribute |
        // --------------

        protected static Logger Log = new Logger("EquipmentSetup");

        protected UCRecipe _UCRecipe = null;


        // ,--------------.
        //  | Properties   |
        // ----------------    

        /// <summary>
        /// 등록된 장비Setup(현재CommonEquipmentSetup객체 - 현재 인스턴스)을 포함하는 에플리케이션 객체
        /// </summary>
        public IAuroraEnvironment AuroraEnv { get; set; }

        /// <summary>
        /// 프로그램 실행시 생성할 현황 뷰 생성 작업
        /// </summary>
        /// <param name="builder"></param>
        public virtual void BuildMainStatusView(MainStatusBuilder builder)
        {

            // Each name must match a device ID given to Register in RegisterDevices, or its status
            // indicator has no device behind it. "Laser", "IO_Board" and "PLC" are registered by
            // the machine's setup (MachineEquipmentSetup), not in this class.
            _ = builder.AddLanguage("en-US", "ko-KR")
                .AddDeviceActiveStatus("Scanner")
                .AddDeviceActiveStatus("Laser")
                .AddDeviceActiveStatus("IO_Board")
                .AddDeviceActiveStatus("PLC")
                .AddDeviceActiveStatus("Light")
                .AddDeviceActiveStatus("SmcChiller");
        }

        /// <summary>
        /// 프로그램 종료 가능한지 체크 해야함.
        /// </summary>
        /// <returns></returns>
        public bool CanShutDown()
        {

            // Always allows shutdown. The method is not virtual, so a derived setup cannot change
            // this answer.
            return true;
        }

        // Controller에 있는 Controller이름을 Equipment Name으로 지정함
        // Equipment에 해당하는 이름을 반환해줘야 함.
        public virtual string GetEquipmentName() => "TELVINIX";

        /// <summary>
        /// Empty by default, so resetting alarms triggers no equipment action unless a derived
        /// setup overrides this method.
        /// </summary>
        public virtual void OnResetAlarm(List<int> codeList)
        {

        }

        /// <summary>
        /// Empty by default; a derived setup overrides it to react when an alarm is raised, with
        /// isHeavy passed through as given.
        /// </summary>
        public virtual void OnSetAlarm(int code, bool isHeavy)
        {

        }
        /// <summary>
        /// 프로그램 종료시 연결된 디바이스 연결을 차례대로 종료
        /// </summary>
        public virtual void OnShutDown()
        {
            // Every registered device is deactivated, including devices that are not
            // auto-activated and devices that were never activated.
            IEnumerable<Device> devices = AuroraEnv.DeviceManager.GetDevices();
            foreach (Device device in devices)
            {
                // A failed Deactivate is only logged and the loop goes on, so one failing device
                // does not stop the others from being shut down.
                if (device.Deactivate() != ErrorCode.NONE)
                    Log.E($"{device.DeviceId} connect fail.");
            }
        }

        /// <summary>
        /// Merges the listed event subjects into one stream and delivers each event on the
        /// dispatcher of the thread that calls this method. Each event is written as a verbose log
        /// line with its subject, parameter and sender; apart from logging, nothing reacts to these
        /// events here.
        /// </summary>
        private void TestSystemEvents()
        {
            // 해당 디바이스에서 개발자가 보고싶은 시나리오를 필터링 후 로그를 남김
            // DispatcherObservable객체(이벤트 딜리게이트 객체)를 호출하는 쓰레드(현재 UI Main 쓰레드)에게 결과를 반환
            DispatcherObservable.ObserveOnDispatcher(
                // 시스템내에서 발생한 이벤트들 중에 원하는 이벤트를 추려서 하나의 이벤트 객체로 병합(Merge)
                Observable.Merge(
                    new[] {
                        // AURORA_SYS에 관련된 이벤트
                        AuroraEnv.EventObservable.AsObservable("AURORA_SYS_EQUIPMENT_LOADED"),
                        AuroraEnv.EventObservable.AsObservable("AURORA_MAIN_MENU_CHANGED"),

                        // 시스템 경보 관련 이벤트
                        AuroraEnv.EventObservable.AsObservable("SYS_ALARM_SET_ALARM"),
                        AuroraEnv.EventObservable.AsObservable("SYS_ALARM_RESET_ALARM"),
                        AuroraEnv.EventObservable.AsObservable("SYS_ALARM_RESET_ALL_ALARM"),
                        AuroraEnv.EventObservable.AsObservable("SYS_ALARM_DESCRIPTIONS_RELOADED"),
                        AuroraEnv.EventObservable.AsObservable("SYS_PERMISSION_CHANGED"),

                        // 메인 윈도우 출력관련 관련 이벤트
                        AuroraEnv.EventObservable.AsObservable("AURORA_REQ_SCREEN_INTERLOCK"),
                        AuroraEnv.EventObservable.AsObservable("AURORA_REQ_MAIN_LOCK"),
                        AuroraEnv.EventObservable.AsObservable("AURORA_REQ_MAIN_LAMP"),

                        //메인 메뉴 출력 관련
                        AuroraEnv.EventObservable.AsObservable("AURORA_REQ_MENU_CHANGE"),
                        AuroraEnv.EventObservable.AsObservable("AURORA_REQ_MAIN_MENU_ENABLE"),

                        // 윈도우 출력관련 관련 이벤트
                        AuroraEnv.EventObservable.AsObservable("AURORA_REQ_WINDOW_MODE"),
                        AuroraEnv.EventObservable.AsObservable("AURORA_REQ_WINDOW_FULL_SCREEN"),

                        // 레시피 출력 관련 이벤트
                        AuroraEnv.EventObservable.AsObservable("AURORA_REQ_MANUAL_BACKUP_START"),

                        AuroraEnv.EventObservable.AsObservable("AURORA_REQ_TOAST_MESSAGE"),
                        AuroraEnv.EventObservable.AsObservable("AURORA_REQ_TOAST_MESSAGE_CLEAR"),

                        AuroraEnv.EventObservable.AsObservable("AURORA_MAIN_ALARM"),
                        AuroraEnv.EventObservable.AsObservable("AURORA_SYS_REQ_CHANGE_LANGUAGE"),

                        AuroraEnv.EventObservable.AsObservable("SYS_CORE_ERROR_OCCURED"),

                        AuroraEnv.EventObservable.AsObservable("AURORA_SYS_EQUIPMENT_LOAD_FAILED"),
                        AuroraEnv.EventObservable.AsObservable("AURORA_SYS_SHUTDOWN"),
                        AuroraEnv.EventObservable.AsObservable("AURORA_SYS_SETTING_CHANGED"),
                        AuroraEnv.EventObservable.AsObservable("AURORA_SYS_DEVICE_ACTIVATED"),
                        AuroraEnv.EventObservable.AsObservable("AURORA_SYS_DEVICE_DEACTIVATED"),
                        AuroraEnv.EventObservable.AsObservable("AURORA_SYS_DEVICE_IS_COMM_ERROR"),
                        AuroraEnv.EventObservable.AsObservable("AURORA_SYS_RECIPE_ACTIVATED"),
                        AuroraEnv.EventObservable.AsObservable("AURORA_SYS_RECIPE_ENTRY_CHANGED"),
                        AuroraEnv.EventObservable.AsObservable("AURORA_SYS_RECIPE_RELOADED"),
                        AuroraEnv.EventObservable.AsObservable("AURORA_SYS_RECIPE_ITEM_CHANGED"),
                        AuroraEnv.EventObservable.AsObservable("SYS_ACTIVATED_RECIPE_MODEL_CHANGED"),

                        AuroraEnv.EventObservable.AsObservable("AURORA_SYS_MODEL_ACTIVATED"),
                        AuroraEnv.EventObservable.AsObservable("AURORA_SYS_MODEL_RELOADED"),
                        AuroraEnv.EventObservable.AsObservable("AURORA_SYS_MODEL_ITEM_CHANGED"),
                        AuroraEnv.EventObservable.AsObservable("AURORA_SYS_MODEL_NAME_CHANGED"),
                        AuroraEnv.EventObservable.AsObservable("AURORA_SYS_MODEL_ENTRY_CHAGNED"),
                        AuroraEnv.EventObservable.AsObservable("AURORA_SYS_LANGUAGE_CHANGED"),
                        AuroraEnv.EventObservable.AsObservable("AURORA_SYS_REQ_MODEL_EDITING_CHANGE")
              })).Subscribe(x =>
              {

                //실 이벤트에 의 원하는 Action을 실행함.
                Log.V($"{x.Subject} :: Param[{x.Param}] From[{x.From}]");
              });
        }






        /// <summary>
        /// 프로그램 실행시 연결된 장비 활성화할 때 쓰레드 처리를 한다.
        /// </summary>
        public async Task ActivateDevices()
        {
            // Task.Run keeps the blocking Activate calls off the caller's thread. Awaiting the
            // task resumes the caller once every device has been tried or the loop has stopped on
            // an exception.
            await Task.Run(() =>
            {
                // The try encloses the whole loop, so an exception from one device skips every
                // device after it. The exception is only logged, and the task still completes
                // normally.
                try
                {
                    IEnumerable<Device> devices = AuroraEnv.DeviceManager.GetDevices();
                    foreach (Device device in devices)
                    {
                        // Devices without auto-activation are skipped entirely and get no
                        // OnPostDeviceActivated call.
                        if (device.IsAutoActivation())
                        {
                            // A failed activation is logged, but it does not prevent the
                            // post-activation callback below.
                            if (device.Activate() != ErrorCode.NONE)
                            {
                                Log.E($"{device.DeviceId} connect fail.");  
                                if (device.DeviceId.Equals("Laser"))
                                {
                                }
                            }
                            // Called whether or not Activate succeeded, and on the worker thread,
                            // so an override cannot assume the device is connected and must
                            // marshal any UI work to the dispatcher itself.
                            OnPostDeviceActivated(device.DeviceId);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.E($"An error occurred OnStartUp : {e.Message}");
                }
            });

        }
        /// <summary>
        /// 프로그램 실행시
        /// 오픈된 에플리케이션이 장치를 연결하거나, 데이터를 읽어오는 등의 작업을 수행해줌
        /// </summary>
        public virtual async void OnStartUp()
        {

            int value = 9999;
            // Logs the current language and the simulation flag at startup.
            Log.I($"{ApplicationExt.CurLang}");
            Log.I($"{ApplicationExt.IsSimulation}");
            Log.I($"value = {value}");

            // 상태값 관리 클래스 초기화
            Status.AuroraEnv = AuroraEnv;

            // 에플리케이션 초기화 때 UI가 모두 Ready된 이후 마지막에 이벤트 메시지를 게시해줌
            AuroraEnv?.EventPublisher?.Publish(new EventMessage(string.Empty, "BOOT_COMPLETED", null));
            Status.BOOT_COMPLETED = true;

            // Must run after AuroraEnv is set. The thread calling OnStartUp supplies the
            // dispatcher on which all logged events arrive.
            TestSystemEvents();
        }

        /// <summary>
        /// 각 장치를 활성화 했을 경우 발생하는 이벤트
        /// </summary>
        /// <param name="dev"></param>
        public virtual void OnPostDeviceActivated(string dev)
        {
            // dev is the ID given to Register, such as "Scanner" or "Light". Both branches do
            // nothing in this base class.
            switch (dev)
            {
                case "Laser":
                    break;
                default:
                    break;
            }
        }

        public virtual void RegisterDevices(IDeviceRegistry registry)
        {
            Aurora.Api.EquipmentInfo eq = AuroraEnv.SettingEntry["Equipment"] as Aurora.Api.EquipmentInfo;

            // The simulation flag is read once here and captured by the factory delegates below,
            // so devices are created in the mode that was in effect at registration.
            bool isSimul = ApplicationExt.IsSimulation;
            Aurora.Api.EquipmentInfo equipmentInfo = AuroraEnv.SettingEntry["Equipment"] as Aurora.Api.EquipmentInfo;

            SystemParameter systemParameter = AuroraEnv.SettingEntry["SystemParameterTELVINIX"] as SystemParameter;

            // `as` yields null if the "Sequence" entry is missing or of another type. The Light
            // view delegate dereferences this value when the view is built, so the entry from
            // RegisterSettings must exist by then.
            SequenceSetting sequenceSetting = AuroraEnv.SettingEntry["Sequence"] as SequenceSetting;

            // ---------------------------------------------------------------------------

            registry
                .Register("Scanner",
                delegate //생성하는 람다식
                {
                    // The registry calls this factory later; nothing is created here. Scanner is
                    // registered with only a factory and a config object, with no configuration
                    // view.
                    return new AuroraLaserScanner.Scanner("Scanner", isSimul);
                },
                new AuroraLaserScanner.ScannerConfig() //장치의 Config 파일
                )
                .Register("SmcChiller",
                delegate
                {
                    return new AuroraChiller.SmcChiller("SmcChiller", 0, isSimul);
                },
                new AuroraChiller.SmcChiller.Config(), //장치의 Config 파일
                  delegate //엔트리에 등록하는 람다 UI
                  {
                      AuroraChiller.UCSMCChillerDevice uCSMCChillerDevice = new();
                      // The view model receives the same "SmcChiller" ID that was used in
                      // Register, so renaming the device means changing both strings.
                      uCSMCChillerDevice.DataContext = new AuroraChiller.UCSMCChillerDeviceViewModel(AuroraEnv, "SmcChiller");
                      return uCSMCChillerDevice;
                  }
                );

                // Vision devices are registered between the fluent chain above and the Light
                // registration below.
                VisionFactory.RegisterDevices(registry);

                // "Light" matches the status indicator added in BuildMainStatusView.
                registry.Register("Light",
                delegate //생성하는 람다식
                {
                    return new AuroraLight.LightDevice("Light",
                        AuroraLight.eLight.UDP_CH10_4IN1, isSimul);
                },
                new AuroraLight.LightConfig(), //장치의 Config 파일
                  delegate //엔트리에 등록하는 람다 UI
                  {
                      AuroraLight.View.UCLight uCLight = new();
                      // LightValue is read when the view is constructed, not at registration, so
                      // the view gets the value current at that moment.
                      uCLight.DataContext = new AuroraLight.View.UCLightViewModel(AuroraEnv, "Light", sequenceSetting.LightValue);
                      return uCLight;
                  }
                );

            // Runs only after every device above has been registered.
            SystemParameterManager.Initialize(AuroraEnv);
        }

        public virtual void RegisterModels(ModelRegister register)
        {
            VisionFactory.RegisterModel(register);
            // Status receives AuroraEnv here and again in OnStartUp through Status.AuroraEnv.
            Status.Init(AuroraEnv);  // 현재 프로그램 상태값 관리 클래스 초기화
        }

        public virtual void RegisterRecipes(RecipeRegister register)
        {
            // Each call replaces the static GUI.Program.dao with a new, initialized instance
            // before vision recipes are registered.
            GUI.Program.dao = new DB.Dao();
            GUI.Program.dao.Initialize();

            VisionFactory.RegisterRecipe(register);
        }
        public virtual void RegisterSequences(SequenceRegister register)
        {
            VisionFactory.RegisterSequences(AuroraEnv, register);
        }

        /// <summary>
        /// No services are registered by this base class.
        /// </summary>
        public virtual void RegisterServices(IServiceRegistry register)
        {
        }

        public virtual void RegisterSettings(SettingRegister register)
        {
            // These keys must match the ones RegisterDevices reads back and the constants in
            // CommonSettingIds. They are repeated as literals, so renaming one means changing all
            // of them.
            register.Invoke(
                "SystemParameterTELVINIX",
                new SystemParameter(),
                null);

            register.Invoke(
                "LaserPowerCalParam",
                new LaserPowerCalParam(),
                null);

            register.Invoke(
                "Sequence",
                new SequenceSetting(),
                null);

            register.Invoke(
                "DoorInterlock",
                new DoorInterlockSetting(),
                null);

            register.Invoke(
                "RmsDatas",
                new SettingRmsDataList(),
                null);

            register.Invoke(
                "UploadDatas",
                new SettingUploadDataList(),
                null);

            // Vision settings are registered after the common ones.
            VisionFactory.RegisterSetting(AuroraEnv, register);
        }

        //프로그램 실행시 연결된 UI 들이 쓰레드가 생성하거나 로딩되었을때 발생하는 UI 이벤트
        //사용자의 원하는 UI 2. Recipe Window  2.~등등 정의가 필요할 경우 구현하는 곳.(ProgramManager.cs 의 RegisterView() 참조)
        public virtual void RegisterViews(IViewManager manager)
        {
            // Needs a running WPF Application. Each call appends another copy of the shared style
            // dictionary from the AuroraUIComponent assembly to the application resources.
            Application.Current.Resources.MergedDictionaries
                .Add(new ResourceDictionary
                {
                    Source = new Uri("pack://application:,,,/AuroraUIComponent;component/Style/Generic.xaml")
                });
        }

        /// <summary>
        /// Not virtual; ingredient registration is left entirely to VisionFactory.
        /// </summary>
        public void RegisterIngredients(IngredientsRegister register)
        {
            VisionFactory.RegisterIngredient(register);
        }

        public void RegisterLanguageResource(LangResourceRegister register)
        {
            VisionFactory.RegisterLanguageResource(register);
        }

        public void RegisterShortcuts(ShortcutRegister register)
        {
            // Binds Alt+S and Alt+C. A new shortcut needs a key combination that is not already in
            // use here.
            register.Invoke("Start Main", "Start Main Desc", ModifierKeys.Alt, Key.S);
            register.Invoke("Screen Capture", "Screen Capture", ModifierKeys.Alt, Key.C);
        }
    }

}
