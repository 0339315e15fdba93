/*
 * Window that hosts the pattern A settings view. The constructor builds the XAML, sets the title,
 * then gives the view a view model built from its four arguments unchanged. ResetPosition places
 * the window relative to the main window.
 */
using VisionCommon;
using WeldingCommon.Vision.Pattern;
using System.Windows;
using System.Windows.Controls;

namespace Machine
{
    /// <summary>
	/// MachinePattern_A_SettingWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MachinePattern_A_SettingWindow : Window, IPatternSettingWindow
    {
        /// <summary>
        /// nameof gives the text "MachinePattern_A", which becomes the window title.
        /// </summary>
        public string WINDOW_TITLE { get => nameof(MachinePattern_A); }

        public MachinePattern_A_SettingWindow(
            PatternAgentBase patternAgent,
            PatternInfo patternInfo,
            MilUI.CameraDisplay cameraDisplay,
            FovInfo fovInfo
        )
        {
            InitializeComponent();
            // Called after InitializeComponent, so it overrides any title set in XAML.
            SetTitle();

            // The named view element exists only after InitializeComponent has run.
            machinePattern_A_SettingView.DataContext = new MachinePattern_A_SettingViewModel
            (
                patternAgent,
                patternInfo,
                cameraDisplay,
                fovInfo
            );
        }
        public void SetTitle()
        {
            Title = WINDOW_TITLE;
        }

        public void ResetPosition()
        {
            // Position is derived from the main window using ratios 0.6 and 0.2.
            Left = WindowUtil.GetLeftWithRatioOnMainWindow(0.6);
            Top = WindowUtil.GetTopWithRatioOnMainWindow(0.2);
        }
    }
}
