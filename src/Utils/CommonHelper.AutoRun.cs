namespace WeldingCommon.Utils
{
    public static partial class CommonHelper
    {
        /// <summary>
        /// Puts the activated recipe's objects on the auto page's canvas.
        /// </summary>
        public static void UpdateAutoRunPage()
        {
            var recipe = Status.AuroraEnv.RecipeManager.ActivatedRecipe();
            if (_MainPage == null || recipe == null) return;

            RecipeHelper.SetObjects(_MainPage.ScannerCanvasCtrlAutoPage, RecipeHelper.getRecipeInfo(recipe.Name));
            _MainPage.ScannerCanvasCtrlAutoPage.Canvas.CommandScaleToFit();
        }
    }
}
