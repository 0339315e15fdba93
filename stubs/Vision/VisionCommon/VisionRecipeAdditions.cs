// Stand-in for the vision framework's recipe layout (VisionCommon.UnitInfo, SubSysInfo, SubSysRecipe and the setup,
// inspection and align recipes; VisionRecipeManager's unit, sub-system and FOV queries): the vision recipe file keeps
// sub-systems (each in a unit) with their recipes, and FOVs (each in a sub-system, on a camera); with no recipe file
// yet, the machine's default is one bottom sub-system with one FOV on the camera Cam0.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace VisionCommon
{
    public enum eUnitId { BOTTOM, TOP }

    public enum eSubSysId { BOTTOM_CAM1, BOTTOM_CAM2, TOP_CAM1, TOP_CAM2 }

    public class UnitInfo
    {
        public eUnitId UnitId { get; set; }
    }

    public class SubSysInfo
    {
        public eUnitId UnitId { get; set; }
        public eSubSysId SubSysId { get; set; }
    }

    public partial class FovInfo
    {
        public eUnitId UnitId { get; set; }
        public eSubSysId SubSysId { get; set; }
        public string CamId { get; set; }
    }

    public class CalSetupRecipe { public int GridCount { get; set; } = 3; }
    public class CenterTuningRecipe { public int RepeatCount { get; set; } = 1; }
    public class AutoFocusRecipe { public double Range { get; set; } }
    public class VisionRepeatRecipe { public int RepeatCount { get; set; } = 1; }
    public class AttachInspRecipe { public double Tolerance { get; set; } }

    public class SubSysSetupRecipe
    {
        public CalSetupRecipe CalSetupRecipe { get; set; }
        public CenterTuningRecipe CenterTuningRecipe { get; set; }
    }

    public class InspRecipe
    {
        public AttachInspRecipe AttachInspRecipe { get; set; }
    }

    public class FovSetupRecipe
    {
        public AutoFocusRecipe AutoFocusRecipe { get; set; }
        public VisionRepeatRecipe VisionRepeatRecipe { get; set; }
    }

    public class InspParams
    {
        public bool BarcodeEnabled { get; set; }
        public bool PatternExistEnabled { get; set; }
    }

    /// <summary>One alignment: the aligner class, its calculation, and the patterns (with reference points) it measures.</summary>
    public class AlignRecipe
    {
        public string AlignId { get; set; }
        public string AlignerName { get; set; }
        public eAlignType AlignType { get; set; } = eAlignType.XYT;
        public List<PatternInfo> Patterns { get; set; } = new List<PatternInfo>();
        public List<DoublePoint> RefPoints { get; set; } = new List<DoublePoint>();
        public InspParams InspParams { get; set; } = new InspParams();
    }

    public class SubSysRecipe
    {
        public SubSysInfo SubSysInfo { get; set; } = new SubSysInfo();
        public SubSysSetupRecipe SubSysSetupRecipe { get; set; } = new SubSysSetupRecipe();
        public InspRecipe InspRecipe { get; set; } = new InspRecipe();
        public List<AlignRecipe> AlignRecipes { get; set; } = new List<AlignRecipe>();
    }

    public partial class FovRecipe
    {
        public FovSetupRecipe FovSetupRecipe { get; set; } = new FovSetupRecipe();
    }

    public partial class VisionRecipe
    {
        public List<SubSysRecipe> SubSysRecipes { get; set; } = new List<SubSysRecipe>();
    }

    public static partial class VisionRecipeManager
    {
        private static bool _loaded;
        private static Aurora.IAuroraEnvironment _loadedFrom;

        public static bool CalibrationEnabled { get; set; }
        public static bool AutoFocusEnabled { get; set; }
        public static bool CenterTuningEnabled { get; set; }
        public static bool VisionRepeatEnabled { get; set; }
        public static bool AttachInspEnabled { get; set; }

        /// <summary>Loads the recipe file; without one, the machine's default recipe.</summary>
        public static void Reload()
        {
            RecipeFileManager.LoadVisionRecipe();
            if (RecipeFileManager.FilePath == null || !File.Exists(RecipeFileManager.FilePath))
            {
                RecipeFileManager.Recipe.SubSysRecipes.Add(new SubSysRecipe { SubSysInfo = new SubSysInfo { UnitId = eUnitId.BOTTOM, SubSysId = eSubSysId.BOTTOM_CAM1 } });
                RecipeFileManager.Recipe.FovRecipes.Add(new FovRecipe { FovInfo = new FovInfo { Name = "FOV1", UnitId = eUnitId.BOTTOM, SubSysId = eSubSysId.BOTTOM_CAM1, CamId = eCamId.Cam0.ToString() } });
            }
            _loaded = true;
            _loadedFrom = VisionEnv.AuroraEnv;
        }

        public static bool IsLoadedFrom(Aurora.IAuroraEnvironment env) => _loaded && ReferenceEquals(_loadedFrom, env);

        public static void EnsureLoaded()
        {
            if (!_loaded) Reload();
        }

        private static List<SubSysRecipe> SubSysRecipes
        {
            get
            {
                EnsureLoaded();
                return RecipeFileManager.Recipe.SubSysRecipes;
            }
        }

        public static List<eUnitId> GetUnitIds() => SubSysRecipes.Select(r => r.SubSysInfo.UnitId).Distinct().ToList();

        public static List<UnitInfo> GetUnitInfos() => GetUnitIds().Select(id => new UnitInfo { UnitId = id }).ToList();

        public static List<SubSysInfo> GetSubSysInfos(eUnitId unitId) => SubSysRecipes.Where(r => r.SubSysInfo.UnitId == unitId).Select(r => r.SubSysInfo).ToList();

        public static List<SubSysInfo> GetSubSysInfos(UnitInfo unitInfo) => GetSubSysInfos(unitInfo.UnitId);

        public static SubSysInfo GetSubSysInfo(eUnitId unitId, eSubSysId subSysId)
            => SubSysRecipes.Select(r => r.SubSysInfo).FirstOrDefault(s => s.UnitId == unitId && s.SubSysId == subSysId);

        public static List<FovInfo> GetFovInfos(SubSysInfo subSysInfo)
        {
            EnsureLoaded();
            return GetFovInfos().Where(f => f.UnitId == subSysInfo.UnitId && f.SubSysId == subSysInfo.SubSysId).ToList();
        }

        public static SubSysRecipe GetSubSysRecipe(SubSysInfo subSysInfo) => SubSysRecipes.FirstOrDefault(r => r.SubSysInfo == subSysInfo);

        public static FovRecipe GetFovRecipe(FovInfo fovInfo)
        {
            EnsureLoaded();
            return RecipeFileManager.Recipe.FovRecipes.FirstOrDefault(r => r.FovInfo == fovInfo);
        }

        /// <summary>The align info of every align recipe of every sub-system.</summary>
        public static List<AlignInfo> GetAlignInfos()
            => SubSysRecipes.SelectMany(s => s.AlignRecipes.Select(a => new AlignInfo { AlignId = a.AlignId, AlignerName = a.AlignerName, AlignType = a.AlignType, SubSysInfo = s.SubSysInfo })).ToList();

        /// <summary>The recipe definition the host keeps under the vision recipe key: the recipe file and its content.</summary>
        public static VisionRecipeDef CreateVisionRecipeDef() => new VisionRecipeDef(eRecipeModelType.Recipe);
        public static VisionRecipeDef CreateVisionModelDef() => new VisionRecipeDef(eRecipeModelType.Model);
        public static VisionRecipeDef CreateVisionIngredientDef() => new VisionRecipeDef(eRecipeModelType.Ingredient);
    }

    public class VisionRecipeDef
    {
        public VisionRecipeDef(eRecipeModelType type)
        {
            VisionRecipeManager.EnsureLoaded();
            RecipeModelType = type;
            FilePath = RecipeFileManager.FilePath;
            Recipe = RecipeFileManager.Recipe;
        }

        public eRecipeModelType RecipeModelType { get; }
        public string FilePath { get; }
        [JsonIgnore] public VisionRecipe Recipe { get; }
    }
}
