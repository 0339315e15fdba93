// Stand-in for the host framework's members the vision module reads (Aurora.Api.EquipmentInfo's simulation and
// sequence modes, Aurora.Api.DataType.ImageSize's channel and bit depth, the motion and setup interfaces of
// Aurora.Api.Devices, the main menu of Aurora.View that IViewManager keeps, the environment's ingredients),
// added to the host core's partial types.
using System.Collections.Generic;
using System.Linq;

namespace Aurora.Api
{
    public enum SequenceMode { Normal, DryRun, Transfer }

    public partial class EquipmentInfo
    {
        public bool SimulationMode { get; set; }
        public SequenceMode SequenceMode { get; set; } = SequenceMode.Normal;
    }
}

namespace Aurora.Api.DataType
{
    public partial class ImageSize
    {
        public int Channel { get; set; } = 1;
        public int BitDepth { get; set; } = 8;
    }
}

namespace Aurora.Api.Devices
{
    public interface IVisionSetup
    {
        void SaveBestPos(double pos);
    }

    public enum ePositionType { Ready, Grab, Align }

    public class Position
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double T { get; set; }
    }

    public interface IMotion
    {
        int RelMove(Position delta);
        int AbsMove(Position position);
        int MovePosition(ePositionType positionType);
        Position GetPosition();
    }
}

namespace Aurora.View
{
    public enum eMenuIcon { Vision, Setting, Manual, Recipe }

    public static class MenuIcon
    {
        public static string GetMenuIcon(eMenuIcon icon) => icon.ToString();
    }

    /// <summary>A main menu entry and its sub-menus (id and view), in the order they were added.</summary>
    public partial class MainMenu
    {
        public MainMenu(string name, object icon)
        {
            Name = name;
            Icon = icon;
        }

        public string Name { get; }
        public object Icon { get; }
        public System.Collections.Generic.List<(string Id, object View)> SubMenus { get; } = new System.Collections.Generic.List<(string Id, object View)>();

        public MainMenu AddSubMenu(string id, object view)
        {
            SubMenus.Add((id, view));
            return this;
        }
    }
}

namespace Aurora.Api.Manager
{
    public partial interface IViewManager
    {
        void RegisterMainMenu(Aurora.View.MainMenu menu);
    }

    public partial class ViewManager
    {
        public System.Collections.Generic.List<Aurora.View.MainMenu> MainMenus { get; } = new System.Collections.Generic.List<Aurora.View.MainMenu>();

        public void RegisterMainMenu(Aurora.View.MainMenu menu) => MainMenus.Add(menu);
    }
}

namespace Aurora.Api
{
    public partial interface IIngredient
    {
        string ActiveItem { get; }
        void ActivateItem(string itemName);
    }

    /// <summary>An ingredient and the item activated on it.</summary>
    public partial class Ingredient : IIngredient
    {
        public Ingredient(string name) { Name = name; }
        public string Name { get; }
        public string ActiveItem { get; private set; }
        public void ActivateItem(string itemName) => ActiveItem = itemName;
    }

    public partial interface IIngredientsManager
    {
        IEnumerable<string> Ingredients();
        IIngredient Ingredient(string name);
    }

    /// <summary>The host's ingredients, by name, in the order they were added.</summary>
    public partial class IngredientsManager : IIngredientsManager
    {
        private readonly List<Ingredient> _ingredients = new List<Ingredient>();

        public void Add(string name) => _ingredients.Add(new Ingredient(name));
        public IEnumerable<string> Ingredients() => _ingredients.Select(i => i.Name).ToList();
        public IIngredient Ingredient(string name) => _ingredients.FirstOrDefault(i => i.Name == name);
    }
}

namespace Aurora
{
    public partial interface IAuroraEnvironment
    {
        Aurora.Api.IIngredientsManager IngredientsManager { get; }
    }

    public partial class AuroraEnvironment
    {
        public Aurora.Api.IngredientsManager Ingredients { get; } = new Aurora.Api.IngredientsManager();
        public Aurora.Api.IIngredientsManager IngredientsManager => Ingredients;
    }
}
