// Stand-in for the vision framework's screens (VisionUI.*): the recipe editor and the Vision menu's sub-menu views,
// plain WPF user controls whose content names what they stand for; the recipe view models keep the environment.
using System.Windows.Controls;
using Aurora;

namespace VisionUI
{
    public abstract class VisionView : UserControl
    {
        protected VisionView() { Content = new TextBlock { Text = GetType().Name }; }
    }
}

namespace VisionUI.RecipeMenu
{
    public class UCVisionRecipeMenuView : VisionView { }

    public abstract class UCVisionRecipeMenuBase
    {
        protected UCVisionRecipeMenuBase(IAuroraEnvironment auroraEnv, bool isReadOnly)
        {
            AuroraEnv = auroraEnv;
            IsReadOnly = isReadOnly;
        }

        public IAuroraEnvironment AuroraEnv { get; }
        public bool IsReadOnly { get; }
    }

    public class UCVisionRecipeMenuRecipe : UCVisionRecipeMenuBase
    {
        public UCVisionRecipeMenuRecipe(IAuroraEnvironment auroraEnv, bool isReadOnly) : base(auroraEnv, isReadOnly) { }
    }

    public class UCVisionRecipeMenuModel : UCVisionRecipeMenuBase
    {
        public UCVisionRecipeMenuModel(IAuroraEnvironment auroraEnv, bool isReadOnly) : base(auroraEnv, isReadOnly) { }
    }

    public class UCVisionRecipeMenuIngredient : UCVisionRecipeMenuBase
    {
        public UCVisionRecipeMenuIngredient(IAuroraEnvironment auroraEnv, bool isReadOnly) : base(auroraEnv, isReadOnly) { }
    }
}

namespace VisionUI.Pattern
{
    public class SubMenuCamPatternRegistrationView : VisionView { }
    public class SubMenuFovPatternRegistrationView : VisionView { }
}

namespace VisionUI.Setup
{
    public class SubMenuCalView : VisionView { }
    public class SubMenuAutoFocusView : VisionView { }
    public class SubMenuCenterTuningView : VisionView { }
    public class SubMenuVisionRepeatView : VisionView { }
}

namespace VisionUI.Aligner
{
    public class SubMenuAlignView : VisionView { }
}

namespace VisionUI.Inspector
{
    public class SubMenuAttachInspView : VisionView { }
    public class SubMenuBcrLogView : VisionView { }
}

namespace VisionUI.ProcTest
{
    public class SubMenuProcTestView : VisionView { }
}

namespace VisionUI.Camera
{
    public class SubMenuMainCamWindow : VisionView { }

    /// <summary>Opens the main camera window once.</summary>
    public partial class CameraUcManager
    {
        private System.Windows.Window _mainCameraWindow;

        public static CameraUcManager Instance { get; } = new CameraUcManager();

        public void ShowMainCameraViewWindow()
        {
            _mainCameraWindow ??= new System.Windows.Window { Title = "Main Camera", Content = new SubMenuMainCamWindow() };
            _mainCameraWindow.Show();
        }
    }
}
