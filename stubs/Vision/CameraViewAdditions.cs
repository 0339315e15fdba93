// Stand-in for the vision framework's camera views as the scanner-operation and auto-run screens use them
// (VisionUI.IpViewManager, VisionUI.Camera.CameraView and CameraUcManager's live switch), the child-image setting
// window (VisionCommonUI.ChildImageSettingWindow) and the save message (MessageBoxUtil.ShowMessageBoxOk,
// StrTokens.MSG_O_SaveCompleted). The views keep the FOV and display they were made for and show no image; the
// live switch keeps which display type is live.
using System.Windows.Controls;
using VisionCommon;
using VisionUI.Camera;

namespace VisionUI
{
    public static partial class IpViewManager
    {
        public static CameraView CreateCameraView(FovInfo fovInfo, eDisplayType displayType) => new CameraView(fovInfo, displayType);
    }
}

namespace VisionUI.Camera
{
    public partial class CameraView : UserControl
    {
        public CameraView(FovInfo fovInfo, eDisplayType displayType)
        {
            FovInfo = fovInfo;
            DisplayType = displayType;
            Content = new TextBlock { Text = $"{fovInfo?.Name} {displayType}" };
        }

        public FovInfo FovInfo { get; }
        public eDisplayType DisplayType { get; }
    }

    public partial class CameraUcManager
    {
        /// <summary>The display type whose cameras are live; null while all are stopped.</summary>
        public eDisplayType? LiveDisplayType { get; private set; }

        public void StartLiveAll(eDisplayType displayType) => LiveDisplayType = displayType;

        public void StopLiveAll() => LiveDisplayType = null;
    }
}

namespace VisionCommonUI
{
    /// <summary>The child-image (scout field position) editor window: keeps the FOV and display it was shown for.</summary>
    public partial class ChildImageSettingWindow : System.Windows.Window
    {
        private static ChildImageSettingWindow _Instance;

        public static ChildImageSettingWindow Instance => _Instance ?? (_Instance = new ChildImageSettingWindow());

        public FovInfo FovInfo { get; private set; }
        public object Display { get; private set; }

        public void Show(FovInfo fovInfo, object display)
        {
            FovInfo = fovInfo;
            Display = display;
            Show();
        }
    }

    public static partial class MessageBoxUtil
    {
        /// <summary>Logs the message and shows it in a WPF message box where WPF runs.</summary>
        public static void ShowMessageBoxOk(string message)
        {
            new Aurora.Api.Logger(nameof(MessageBoxUtil)).I(message);
            if (System.Windows.Application.Current != null)
                System.Windows.MessageBox.Show(message, "Info", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }
    }
}

namespace VisionCommonUI.Resources
{
    public static partial class StrTokens
    {
        public static string MSG_O_SaveCompleted => "Save completed.";
    }
}
