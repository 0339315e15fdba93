// Stand-in for the vision framework's camera and pattern list views (VisionUI.IpViewManager, CameraView,
// VisionUI.Pattern.PatternListView, FovPatternListViewModel): a camera view names its FOV and display type and shows
// the display's image id; the pattern list shows the FOV's main patterns.
using System.Collections.Generic;
using System.Windows.Controls;
using VisionCommon;
using VisionUI.Pattern;

namespace VisionUI
{
    public class CameraView : UserControl
    {
        public CameraView(FovInfo fovInfo, eDisplayType displayType)
        {
            FovInfo = fovInfo;
            DisplayType = displayType;
            Content = new TextBlock { Text = $"{fovInfo?.Name} {displayType}" };
        }

        public FovInfo FovInfo { get; }
        public eDisplayType DisplayType { get; }
        public ICameraDisplay Display => CameraDisplayManager.GetDisplay(FovInfo, DisplayType);
    }

    public static class IpViewManager
    {
        public static CameraView CreateCameraView(FovInfo fovInfo, eDisplayType displayType) => new CameraView(fovInfo, displayType);

        public static void DisposeCameraView(UserControl cameraView) => cameraView.Content = null;

        public static FovPatternListViewModel CreateFovPatternListViewModel(FovInfo fovInfo, UserControl cameraView) => new FovPatternListViewModel(fovInfo);
    }
}

namespace VisionUI.Pattern
{
    public class FovPatternListViewModel
    {
        public FovPatternListViewModel(FovInfo fovInfo) { FovInfo = fovInfo; }

        public FovInfo FovInfo { get; }

        public List<PatternInfo> Patterns => FovPatternAgentManager.GetAgent(FovInfo.ToSubSysInfo()).GetMainPatterns(FovInfo);
    }

    public class PatternListView : UserControl
    {
        public PatternListView(FovInfo fovInfo)
        {
            var list = new ListBox { DisplayMemberPath = nameof(PatternInfo.PatternId) };
            list.SetBinding(ItemsControl.ItemsSourceProperty, nameof(FovPatternListViewModel.Patterns));
            Content = list;
        }
    }
}
