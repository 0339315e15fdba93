// Stand-in for the host framework's device registry and manager (Aurora.Api.Manager.IDeviceRegistry,
// IDeviceManager): keeps each registered device with its config, creates it from its factory on first use, and
// keeps the configs in files (devices/<id>.json) under the environment's setting folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aurora.Api;
using Newtonsoft.Json;

namespace Aurora.Api.Manager
{
    public partial interface IDeviceRegistry
    {
        IDeviceRegistry Register(string id, Func<Device> factory, IDeviceConfig config, Func<object> view = null);
    }

    public partial interface IDeviceManager
    {
        IEnumerable<Device> GetDevices();
        object GetDevice(string id);
        Device this[string id] { get; }
        IDeviceConfig GetDeviceConfig(string id);
        void SaveDeviceConfig(string id);
    }

    public partial class DeviceManager : IDeviceManager, IDeviceRegistry
    {
        public partial class Entry
        {
            public string Id;
            public Func<Device> Factory;
            public IDeviceConfig Config;
            public Func<object> View;
            public Device Device;
        }

        private readonly IAuroraEnvironment _env;
        private readonly List<Entry> _entries = new List<Entry>();

        public DeviceManager(IAuroraEnvironment env) { _env = env; }

        private string ConfigPath(string id)
        {
            string folder = (_env as AuroraEnvironment)?.SettingFolder;
            return folder == null ? null : Path.Combine(folder, "devices", id + ".json");
        }

        public IEnumerable<Entry> Entries => _entries;

        public IDeviceRegistry Register(string id, Func<Device> factory, IDeviceConfig config, Func<object> view = null)
        {
            string path = ConfigPath(id);
            if (config != null && path != null && File.Exists(path))
                JsonConvert.PopulateObject(File.ReadAllText(path), config, SettingEntry.JsonSettings);
            _entries.RemoveAll(e => e.Id == id);
            _entries.Add(new Entry { Id = id, Factory = factory, Config = config, View = view });
            return this;
        }

        private Device Create(Entry entry)
        {
            if (entry.Device == null && entry.Factory != null)
            {
                Device device = entry.Factory();
                if (device != null)
                {
                    if (device.DeviceId == null)
                        device.DeviceId = entry.Id;
                    device.DeviceConfig = entry.Config;
                    device.EventPublisher = _env.EventPublisher;
                }
                entry.Device = device;
            }
            return entry.Device;
        }

        public IEnumerable<Device> GetDevices() => _entries.Select(Create).Where(d => d != null).ToList();

        public object GetDevice(string id) => this[id];

        public Device this[string id]
        {
            get
            {
                Entry entry = _entries.FirstOrDefault(e => e.Id == id);
                return entry == null ? null : Create(entry);
            }
        }

        public IDeviceConfig GetDeviceConfig(string id) => _entries.FirstOrDefault(e => e.Id == id)?.Config;

        public void SaveDeviceConfig(string id)
        {
            IDeviceConfig config = GetDeviceConfig(id);
            string path = ConfigPath(id);
            if (config == null || path == null)
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(config, SettingEntry.JsonSettings));
        }
    }
}
