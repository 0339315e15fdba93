// Stand-in for the host framework's registration hooks (Aurora.Api register delegates, IServiceRegistry,
// IViewManager, Aurora.View.MainStatusBuilder, EquipmentInfo): each keeps what the module registers, by id, so
// that the host can use it.
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Aurora.Api
{
    public delegate void RecipeRegister(string id, object definition, Func<string, object, object> view);
    public delegate void ModelRegister(string id, object definition, Func<string, object, object> view, bool option);
    public delegate void IngredientsRegister(string id, object definition, bool option, Func<string, object, object> view);
    public delegate void SequenceRegister(string id, SequenceBuilder builder, Func<string, object> view);
    public delegate void LangResourceRegister(Type resource);
    public delegate void ShortcutRegister(string name, string description, ModifierKeys modifiers, Key key);

    public partial class EquipmentInfo : ISettingItem
    {
        public string Name { get; set; }
    }

    /// <summary>What the setup hooks registered, kept for the host.</summary>
    public partial class Registrations
    {
        public readonly Dictionary<string, object> Recipes = new Dictionary<string, object>();
        public readonly Dictionary<string, object> Models = new Dictionary<string, object>();
        public readonly Dictionary<string, object> Ingredients = new Dictionary<string, object>();
        public readonly List<Type> LanguageResources = new List<Type>();
        public readonly List<(string Name, string Description, ModifierKeys Modifiers, Key Key)> Shortcuts = new List<(string, string, ModifierKeys, Key)>();

        public RecipeRegister RecipeRegister => (id, def, view) => Recipes[id] = def;
        public ModelRegister ModelRegister => (id, def, view, option) => Models[id] = def;
        public IngredientsRegister IngredientsRegister => (id, def, option, view) => Ingredients[id] = def;
        public LangResourceRegister LangResourceRegister => type => LanguageResources.Add(type);
        public ShortcutRegister ShortcutRegister => (name, desc, mod, key) => Shortcuts.Add((name, desc, mod, key));
    }
}

namespace Aurora.Api.Manager
{
    public partial interface IServiceRegistry
    {
        IServiceRegistry Register(string id, object service);
    }

    public partial interface IViewManager
    {
    }

    public partial class ServiceRegistry : IServiceRegistry
    {
        public readonly Dictionary<string, object> Services = new Dictionary<string, object>();

        public IServiceRegistry Register(string id, object service)
        {
            Services[id] = service;
            return this;
        }

        public object this[string id] => Services.TryGetValue(id, out object s) ? s : null;
    }

    public partial class ViewManager : IViewManager
    {
    }
}

namespace Aurora.View
{
    public partial class MainStatusBuilder
    {
        public List<string> Languages { get; } = new List<string>();
        public List<string> DeviceActiveStatus { get; } = new List<string>();

        public MainStatusBuilder AddLanguage(params string[] languages)
        {
            Languages.AddRange(languages);
            return this;
        }

        public MainStatusBuilder AddDeviceActiveStatus(string deviceId)
        {
            DeviceActiveStatus.Add(deviceId);
            return this;
        }
    }
}
