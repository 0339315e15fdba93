using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using CoreUnit.Control.UserControl.Canvas;
using CoreUnit.Scanner.UserControl.ScannerCanvas;
using DB.Recipe;
using GUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace WeldingCommon.Utils
{
    /// <summary>
    /// Keeps the teaching recipes: each recipe is the teaching canvas's objects and the scanner
    /// parameter table, in DATA_PATH\_config_recipe\&lt;recipe&gt;\TeachingEditor.json.
    /// </summary>
    public static class RecipeHelper
    {
        /// <summary>
        /// The recipe shown on the teaching page (id, name); (-1, null) before any.
        /// </summary>
        public static (int, string) SelectedRecipe { get; set; } = (-1, null);

        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            TypeNameHandling = TypeNameHandling.Auto,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ContractResolver = new RecipeContractResolver(),
        };

        /// <summary>
        /// Draw objects are kept by their own fields; their PointF views are computed from them.
        /// </summary>
        private class RecipeContractResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                if (property.PropertyType == typeof(PointF))
                    property.Ignored = true;
                return property;
            }
        }

        public static string RecipeFile(string recipeName)
        {
            if (Program.dao == null)
                Program.dao = new DB.Dao();
            if (!Program.dao.IsOpened)
                Program.dao.Initialize();
            return Path.Combine(Program.dao.DataPath, "_config_recipe", recipeName, "TeachingEditor.json");
        }

        /// <summary>
        /// Shows the activated recipe on the teaching page.
        /// </summary>
        public static void OnActiveReloaded()
        {
            var recipe = Status.AuroraEnv.RecipeManager.ActivatedRecipe();
            if (recipe == null) return;

            SelectedRecipe = (recipe.Id, recipe.Name);
            ReloadRecipe(recipe.Name);
        }

        /// <summary>
        /// Writes the teaching canvas and the parameter table as the recipe. Without overwrite an
        /// existing recipe file is kept.
        /// </summary>
        public static void SaveRecipe(string recipeName, bool overwrite)
        {
            string file = RecipeFile(recipeName);
            if (!overwrite && File.Exists(file)) return;

            MainPage mainPage = CommonHelper.GetMainPage();
            RecipeWeldingLines lines = new RecipeWeldingLines
            {
                Layers = mainPage.ScannerCanvasCtrlTeaching.Model.Layers.Select(l => l.Objects.ToList()).ToList(),
                ScanParams = ScannerCanvasUserCtrl.ScannerParams.ToList(),
            };
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonConvert.SerializeObject(lines, JsonSettings));
        }

        /// <summary>
        /// Puts the saved recipe on the teaching canvas and into the parameter table.
        /// </summary>
        public static void ReloadRecipe(string recipeName)
        {
            RecipeWeldingLines lines = getRecipeInfo(recipeName);
            MainPage mainPage = CommonHelper.GetMainPage();
            SetObjects(mainPage.ScannerCanvasCtrlTeaching, lines);
            for (int i = 0; i < lines.ScanParams.Count && i < ScannerCanvasUserCtrl.ScannerParams.Length; i++)
                ScannerCanvasUserCtrl.ScannerParams[i] = lines.ScanParams[i];
            mainPage.UpdateObjetsInTreeView();
        }

        /// <summary>
        /// The recipe as saved; a recipe never saved has no objects and the default parameters.
        /// </summary>
        public static RecipeWeldingLines getRecipeInfo(string recipeName)
        {
            string file = RecipeFile(recipeName);
            if (!File.Exists(file))
                return new RecipeWeldingLines { ScanParams = Enumerable.Range(0, ScannerCanvasUserCtrl.ScannerParams.Length).Select(i => new ScannerParam()).ToList() };
            return JsonConvert.DeserializeObject<RecipeWeldingLines>(File.ReadAllText(file), JsonSettings);
        }

        /// <summary>
        /// Replaces the objects of each canvas layer with the recipe's.
        /// </summary>
        public static void SetObjects(ScannerCanvasUserCtrl canvas, RecipeWeldingLines lines)
        {
            CanvasLayer[] layers = canvas.Model.Layers;
            for (int i = 0; i < layers.Length; i++)
                layers[i].Objects = i < lines.Layers.Count ? lines.Layers[i] : new List<IDrawObject>();
            canvas.Invalidate();
        }
    }
}
