// Stand-in for what the host framework gives the teaching, model and auto-run screens: the model manager
// (Aurora.Api.Manager.IModelManager) over the environment's model items, the recipe and model view-model hooks the
// host calls (IRecipeViewModel, IModelViewModel, RecipeEntryChangedParam), the logged-in permission level
// (Aurora.Framework.Core.eAuthLevel), the language tokens of the registered resources (FindStrToken) and the
// sequence diagram window (WinSequenceDiagram), which keeps its parameters and shows no diagram.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Aurora.Api.Manager;
using Aurora.Framework.Core;

namespace Aurora.Api.Manager
{
    public partial interface IModelManager
    {
        IEnumerable<string> Models();
        void ActivateModel(string modelName, string from);
        object ModelItem(string modelName, string itemKey);
    }

    public partial interface IModelViewModel
    {
        void OnChanged(string modelName);
        void Reloaded(string modelName);
        bool CanRename(string oldName, string newName, out string errMsg);
        bool PreSaved(string modelName);
        void OnSaved(string modelName);
    }
}

namespace Aurora.Api
{
    public partial class ModelEntry : IModelManager
    {
        /// <summary>The models of the activated recipe, in order.</summary>
        public readonly List<string> ModelNames = new List<string>();

        public string ActivatedModel { get; private set; }

        public IEnumerable<string> Models() => ModelNames;

        public void ActivateModel(string modelName, string from) => ActivatedModel = modelName;
    }
}

namespace Aurora
{
    public partial interface IAuroraEnvironment
    {
        IModelManager ModelManager { get; }
    }

    public partial class AuroraEnvironment
    {
        public IModelManager ModelManager => Models;
    }

    public static partial class ApplicationExt
    {
        /// <summary>The logged-in level; nobody logged in is an operator.</summary>
        public static eAuthLevel PermissionLevel { get; set; } = eAuthLevel.Operator;

        /// <summary>
        /// The text of a language token: a public static string member of that name on a resource type the module
        /// registered, else the fallback.
        /// </summary>
        public static string FindStrToken(this System.Windows.Application application, string token, bool useFallback, string fallback)
        {
            IEnumerable<Type> resources = (Environment as AuroraEnvironment)?.Registrations.LanguageResources ?? Enumerable.Empty<Type>();
            foreach (Type type in resources)
            {
                object value = (object)type.GetProperty(token, BindingFlags.Public | BindingFlags.Static)?.GetValue(null)
                    ?? type.GetField(token, BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
                if (value is string text)
                    return text;
            }
            return useFallback ? fallback : token;
        }
    }
}

namespace Aurora.Framework.Core
{
    /// <summary>Lower values are more privileged.</summary>
    public enum eAuthLevel
    {
        Administrator,
        Engineer,
        Operator,
    }
}

namespace Aurora.View.RecipeCollection
{
    public partial interface IRecipeViewModel
    {
        void OnChanged((int id, string name) recipe);
        void Reloaded((int id, string name) recipe);
        void OnModelSelectChanged(string modelName);
        bool PreSaved(int id, string recipeName);
        void OnSaved(int id, string recipeName);
    }
}

namespace Aurora.View.DataControl
{
    /// <summary>What changed in the recipe list; -1 is no id.</summary>
    public partial class RecipeEntryChangedParam
    {
        public int AddedId { get; set; } = -1;
        public int RemovedId { get; set; } = -1;
        public int CopiedFromId { get; set; } = -1;
        public int CopiedToId { get; set; } = -1;
        public int RenameOldId { get; set; } = -1;
        public int RenameNewId { get; set; } = -1;
    }
}

namespace Aurora.View
{
    public enum eDiagramType { Execute }

    public enum eLineType { Lines }

    public partial class SeqDrawerParam
    {
        public string SequenceId { get; set; }
        public eDiagramType DiagramType { get; set; }
        public eLineType LineType { get; set; }
        public bool IsShowSubSequence { get; set; }
        public List<string> VisibleKeys { get; set; }
    }

    public partial class WinSequenceDiagram : System.Windows.Window
    {
        public WinSequenceDiagram(string sequenceId)
        {
            SequenceId = sequenceId;
            Title = sequenceId;
        }

        public string SequenceId { get; }
        public SeqDrawerParam DrawerParam { get; private set; }
        public object SequenceParam { get; set; }

        public void SetParam(SeqDrawerParam param) => DrawerParam = param;
    }
}
