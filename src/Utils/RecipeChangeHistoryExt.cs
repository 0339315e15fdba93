using Aurora.Api.Manager;
using WeldingCommon.Recipes;

namespace WeldingCommon.Utils
{
    /// <summary>
    /// Reaches the recipe change history from the host's recipe manager.
    /// </summary>
    public static class RecipeChangeHistoryExt
    {
        private static readonly RecipeChangeHistoryHandler _Handler = new RecipeChangeHistoryHandler();

        public static RecipeChangeHistoryHandler RchHandler(this IRecipeManager recipeManager)
        {
            return _Handler;
        }
    }
}
