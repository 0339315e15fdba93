using Aurora.Api;
using Aurora.Api.Manager;

namespace WeldingCommon.Models
{
    /// <summary>
    /// The model item kept under CommonModelIds.EquipmentSpecificModel for each model: how a teaching
    /// run of that model streams and blows.
    /// </summary>
    public class EquipmentSpecificModel
    {
        public bool UseStream { get; set; }
        public bool UseBlow { get; set; }
        public int IntervalTimeBlowOn { get; set; }
        public int IntervalTimeBlowOff { get; set; }
    }

    public static class EquipmentSpecificModelUtil
    {
        /// <summary>
        /// The activated recipe and the equipment-specific item of its model; model is null when no
        /// recipe or model is active or the model holds no such item.
        /// </summary>
        public static (RecipeItem recipe, EquipmentSpecificModel model) GetCurrentRecipeEquipmentSpecificModel()
        {
            RecipeItem recipe = Status.AuroraEnv.RecipeManager.ActivatedRecipe();
            string modelName = Status.AuroraEnv.RecipeManager.ActivatedModelName();
            if (modelName == null)
                return (recipe, null);
            return (recipe, Status.AuroraEnv.ModelManager.ModelItem(modelName, CommonModelIds.EquipmentSpecificModel) as EquipmentSpecificModel);
        }
    }
}
