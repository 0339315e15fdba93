// Stand-in for the host framework's environment (Aurora.IAuroraEnvironment, Aurora.ApplicationExt): one object
// that holds the device manager, the event bus, the alarm service, the setting entry (files under a folder) and
// the sequence entry of a running host.
using Aurora.Api;
using Aurora.Api.Manager;

namespace Aurora
{
    public partial interface IAuroraEnvironment
    {
        IDeviceManager DeviceManager { get; }
        IEventPublisher EventPublisher { get; }
        IEventObservable EventObservable { get; }
        IAlarmService AlarmService { get; }
        ISettingEntry SettingEntry { get; }
        ISequenceEntry SequenceEntry { get; }
    }

    public partial class AuroraEnvironment : IAuroraEnvironment
    {
        /// <summary>Settings are kept as one file per id under settingFolder; AlarmDescriptions.csv there, if present, is the alarm table.</summary>
        public AuroraEnvironment(string settingFolder)
        {
            SettingFolder = settingFolder;
            Bus = new EventBus();
            Devices = new DeviceManager(this);
            Alarms = new AlarmService(Bus);
            string alarmTable = System.IO.Path.Combine(settingFolder, "AlarmDescriptions.csv");
            if (System.IO.File.Exists(alarmTable))
                Alarms.LoadDescriptions(alarmTable);
            Settings = new SettingEntry(settingFolder, Bus);
            Sequences = new SequenceEntry(this);
            Services = new ServiceRegistry();
            Recipes = new RecipeEntry();
            Models = new ModelEntry();
            Registrations = new Registrations();
            ApplicationExt.Environment = this;
        }

        public string SettingFolder { get; }
        public EventBus Bus { get; }
        public DeviceManager Devices { get; }
        public AlarmService Alarms { get; }
        public SettingEntry Settings { get; }
        public SequenceEntry Sequences { get; }
        public ServiceRegistry Services { get; }
        public RecipeEntry Recipes { get; }
        public ModelEntry Models { get; }
        public Registrations Registrations { get; }

        public IDeviceManager DeviceManager => Devices;
        public IEventPublisher EventPublisher => Bus;
        public IEventObservable EventObservable => Bus;
        public IAlarmService AlarmService => Alarms;
        public ISettingEntry SettingEntry => Settings;
        public ISequenceEntry SequenceEntry => Sequences;
    }

    public static partial class ApplicationExt
    {
        /// <summary>The environment the host made last.</summary>
        public static IAuroraEnvironment Environment { get; set; }

        public static string CurLang { get; set; } = "en-US";

        public static bool IsSimulation { get; set; } = true;

        public static IAuroraEnvironment AuroraEnv(this System.Windows.Application application) => Environment;
    }
}
