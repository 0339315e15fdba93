// Stand-in for the vision framework's environment and recipe store (VisionCommon.VisionEnv, FovInfo, FovRecipe,
// VisionRecipeManager, RecipeFileManager): the FOV recipes are plain data kept in one JSON file
// (vision/VisionRecipe.json under the host's setting folder unless FilePath is set).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aurora;
using Newtonsoft.Json;

namespace VisionCommon
{
    public static partial class VisionEnv
    {
        private static IAuroraEnvironment _auroraEnv;

        /// <summary>The host's environment; the vision recipe is read again from a new environment's setting folder.</summary>
        public static IAuroraEnvironment AuroraEnv
        {
            get => _auroraEnv;
            set
            {
                if (ReferenceEquals(_auroraEnv, value)) return;
                _auroraEnv = value;
                VisionRecipeManager.Reload();
            }
        }
    }

    public partial class FovInfo
    {
        public string Name { get; set; }
    }

    public partial class CalFovRecipe
    {
        public DoublePoint PixelSize { get; set; } = new DoublePoint(1, 1);
    }

    public partial class FovRecipe
    {
        public FovInfo FovInfo { get; set; } = new FovInfo();
        public CalFovRecipe CalFovRecipe { get; set; } = new CalFovRecipe();
    }

    public partial class VisionRecipe
    {
        public List<FovRecipe> FovRecipes { get; set; } = new List<FovRecipe>();
    }

    public static partial class RecipeFileManager
    {
        private static string _filePath;

        public static string FilePath
        {
            get => _filePath ?? ((VisionEnv.AuroraEnv as AuroraEnvironment)?.SettingFolder is string folder
                ? Path.Combine(folder, "vision", "VisionRecipe.json") : null);
            set => _filePath = value;
        }

        public static VisionRecipe Recipe { get; set; } = new VisionRecipe();

        public static void LoadVisionRecipe()
        {
            string path = FilePath;
            Recipe = path != null && File.Exists(path)
                ? JsonConvert.DeserializeObject<VisionRecipe>(File.ReadAllText(path)) ?? new VisionRecipe()
                : new VisionRecipe();
        }

        public static void SaveVisionRecipe()
        {
            string path = FilePath;
            if (path == null)
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(Recipe, Formatting.Indented));
        }
    }

    public static partial class VisionRecipeManager
    {
        public static List<FovInfo> GetFovInfos() => RecipeFileManager.Recipe.FovRecipes.Select(r => r.FovInfo).ToList();

        public static List<FovRecipe> GetFovRecipes(List<FovInfo> fovInfos)
            => RecipeFileManager.Recipe.FovRecipes.Where(r => fovInfos.Contains(r.FovInfo)).ToList();
    }
}
