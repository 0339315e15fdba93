// Stand-in for the host framework's setting store (Aurora.Api.ISettingItem, SettingEntry, SettingRegister): each
// registered setting is kept under its id, loaded from and saved to <folder>/<id>.json, and a save publishes
// AURORA_SYS_SETTING_CHANGED (From = who saved, Param = the id).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Aurora.Api
{
    public partial interface ISettingItem
    {
    }

    public delegate void SettingRegister(string id, ISettingItem item, Func<string, object, object> view);

    public partial interface ISettingEntry
    {
        object this[string id] { get; }
        void Save(string id, object item, string from);
    }

    public partial class SettingEntry : ISettingEntry
    {
        public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        private readonly string _folder;
        private readonly IEventPublisher _publisher;
        private readonly Dictionary<string, object> _items = new Dictionary<string, object>();
        private readonly Dictionary<string, Func<string, object, object>> _views = new Dictionary<string, Func<string, object, object>>();

        public SettingEntry(string folder, IEventPublisher publisher)
        {
            _folder = folder;
            _publisher = publisher;
        }

        private string PathOf(string id) => Path.Combine(_folder, id + ".json");

        public IEnumerable<string> Ids => _items.Keys;

        /// <summary>The host's registration: the saved file, if there is one, fills the registered item.</summary>
        public void Register(string id, ISettingItem item, Func<string, object, object> view)
        {
            if (item != null && File.Exists(PathOf(id)))
                JsonConvert.PopulateObject(File.ReadAllText(PathOf(id)), item, JsonSettings);
            _items[id] = item;
            _views[id] = view;
        }

        public SettingRegister Registrar => Register;

        public object this[string id] => _items.TryGetValue(id, out object item) ? item : null;

        public void Save(string id, object item, string from)
        {
            _items[id] = item;
            Directory.CreateDirectory(_folder);
            File.WriteAllText(PathOf(id), JsonConvert.SerializeObject(item, JsonSettings));
            _publisher?.Publish(new EventMessage(from, "AURORA_SYS_SETTING_CHANGED", id));
        }
    }
}
