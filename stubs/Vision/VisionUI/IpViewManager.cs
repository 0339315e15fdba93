// Stand-in for the vision framework's pattern list view and its camera-view housekeeping (VisionUI.IpViewManager's
// DisposeCameraView and CreateFovPatternListViewModel, VisionUI.Pattern.PatternListView, FovPatternListViewModel): a
// disposed camera view lets go of its content; the pattern list shows the FOV's main patterns.
using System.Collections.Generic;
using System.Windows.Controls;
using VisionCommon;
using VisionUI.Pattern;

namespace VisionUI
{
    public static partial class IpViewManager
    {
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
