// Stand-in for the host framework's recipe manager (Aurora.Api.Manager.IRecipeManager): the environment's recipe
// entry answers it, with the recipes the host lists and the one it activated.
using System.Collections.Generic;
using System.Linq;
using Aurora.Api.Manager;

namespace Aurora.Api.Manager
{
    public partial class RecipeItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ModelName { get; set; }
    }

    public partial interface IRecipeManager
    {
        IEnumerable<RecipeItem> Recipes();
        RecipeItem ActivatedRecipe();
        string ActivatedModelName();
    }
}

namespace Aurora.Api
{
    public partial class RecipeEntry : IRecipeManager
    {
        public readonly List<RecipeItem> RecipeList = new List<RecipeItem>();
        public int ActivatedId { get; set; } = -1;

        public IEnumerable<RecipeItem> Recipes() => RecipeList;
        public RecipeItem ActivatedRecipe() => RecipeList.FirstOrDefault(r => r.Id == ActivatedId);
        public string ActivatedModelName() => ActivatedRecipe()?.ModelName;
    }
}

namespace Aurora
{
    public partial interface IAuroraEnvironment
    {
        IRecipeManager RecipeManager { get; }
    }

    public partial class AuroraEnvironment
    {
        public IRecipeManager RecipeManager => Recipes;
    }
}
