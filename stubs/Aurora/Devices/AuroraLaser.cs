// Stand-in for the fiber laser plug-in (AuroraLaser): a simulated laser that opens with its config, keeps the
// pilot-laser and emission state it is set to, and keeps its power profiles in a JSON file (the file the power
// profile screen writes, LaserConfig.PowerProfileFile): LoadPowerProfile reads it, Add/Copy/Delete change it.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aurora.Api;
using AuroraDeviceCommon;
using Newtonsoft.Json;

namespace AuroraLaser
{
    public enum eTruFiberType
    {
        TRUFIBERTYPE_S,
        TRUFIBERTYPE_P,
        CALPERCENT_TO_MEASURED_VOLTAGE,
        V30E,
        V30EDual,
        V66T,
    }

    public class LaserConfig : IDeviceConfig
    {
        public eTruFiberType TruFiberType { get; set; }
        public string PowerProfileFile { get; set; } = "PowerProfileTest.json";
    }

    public class PowerProfileParam
    {
        public double Time { get; set; }
        public double StartPowerPercent { get; set; }
        public double EndPowerPercent { get; set; }

        public void Copy(PowerProfileParam other)
        {
            Time = other.Time;
            StartPowerPercent = other.StartPowerPercent;
            EndPowerPercent = other.EndPowerPercent;
        }
    }

    public class PowerProfile
    {
        public List<PowerProfileParam> PowerProfileParams { get; set; } = new List<PowerProfileParam>();
    }

    public class PowerProfilesList
    {
        public List<PowerProfile> PowerProfiles { get; set; } = new List<PowerProfile>();
    }

    public class TopRootObject
    {
        public List<PowerProfilesList> PowerProfilesLists { get; set; } = new List<PowerProfilesList>();
    }

    public class Laser : Device
    {
        private bool _open, _pilotOn, _pilotSetBit;

        public Laser(string deviceId, bool isSimul) : base(deviceId, isSimul) { }

        public LaserConfig Config => this.ConfigOf<LaserConfig>();

        public bool IsEmission { get; private set; }

        protected override int DoActivate(IDeviceConfig config) => Open(Config);

        protected override int DoDeactivate() { _open = false; IsEmission = false; return 0; }

        public int Open(LaserConfig config)
        {
            DeviceConfig = config;
            _open = true;
            return 0;
        }

        public bool GetConnected() => _open;

        public bool GetLaserReady() => _open;

        public int LaserOn() { IsEmission = _open; return _open ? 0 : -1; }

        public int LaserOff() { IsEmission = false; return 0; }

        public int PilotLaserOn() { _pilotSetBit = true; _pilotOn = _open; return 0; }

        public int PilotLaserOff() { _pilotSetBit = false; _pilotOn = false; return 0; }

        public bool GetPilotLaserStatus() => _pilotOn;

        public bool GetPilotLaserSetBitStatus() => _pilotSetBit;

        #region Power profiles
        public TopRootObject LoadPowerProfile()
        {
            string file = Config.PowerProfileFile;
            if (file == null || !File.Exists(file))
                return new TopRootObject();
            return JsonConvert.DeserializeObject<TopRootObject>(File.ReadAllText(file)) ?? new TopRootObject();
        }

        private void Save(TopRootObject root) => File.WriteAllText(Config.PowerProfileFile, JsonConvert.SerializeObject(root, Formatting.Indented));

        /// <summary>Adds a profile list holding one profile with one step at zero.</summary>
        public void AddPowerProfile()
        {
            TopRootObject root = LoadPowerProfile();
            var list = new PowerProfilesList();
            list.PowerProfiles.Add(new PowerProfile { PowerProfileParams = { new PowerProfileParam() } });
            root.PowerProfilesLists.Add(list);
            Save(root);
        }

        public void CopyPowerProfile(int index)
        {
            TopRootObject root = LoadPowerProfile();
            if (index < 0 || index >= root.PowerProfilesLists.Count)
                return;
            root.PowerProfilesLists.Add(JsonConvert.DeserializeObject<PowerProfilesList>(JsonConvert.SerializeObject(root.PowerProfilesLists[index])));
            Save(root);
        }

        public void DeleteProfiles(int index)
        {
            TopRootObject root = LoadPowerProfile();
            if (index < 0 || index >= root.PowerProfilesLists.Count)
                return;
            root.PowerProfilesLists.RemoveAt(index);
            Save(root);
        }
        #endregion
    }
}
