/*
 * User control plus its view model for the pattern A settings window. The view model stores the
 * pattern agent, pattern info, camera display and FOV info that the window passes in, and exposes
 * only PatternInfo, which raises change notification through SetProperty. Dispose releases
 * nothing.
 */
using MilUI;
using System;
using VisionCommon;
using System.Windows;
using System.Windows.Controls;

namespace Machine
{
    /// <summary>
	/// MachinePattern_A_SettingView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MachinePattern_A_SettingView : UserControl, IDisposable
    {
        public MachinePattern_A_SettingView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Empty, because the view holds no resources of its own.
        /// </summary>
        public void Dispose()
        {

        }
    }

    // ------------------------------------------------------------------------------------------------
    /// <summary>
    /// machineMachinePattern_A_SettingView를 반영하여 View에서 ViewModel을 동기화 시켜주는 모델 클래스
    /// </summary>
    public class MachinePattern_A_SettingViewModel : Aurora.View.NotifyPropertyChangedBase
    {
        /// <summary>
        /// These four fields are set once in the constructor. Only _patternInfo is reachable from
        /// bindings, through PatternInfo.
        /// </summary>
        private PatternInfo _patternInfo;
        private PatternAgentBase _patternAgent;
        private CameraDisplay _cameraDisplay;
        private FovInfo _fovInfo;

        public PatternInfo PatternInfo { get => _patternInfo; set => SetProperty(ref _patternInfo, value); }

        /// <summary>
        /// Assigns the backing fields directly, so no PropertyChanged is raised during
        /// construction.
        /// </summary>
        public MachinePattern_A_SettingViewModel(PatternAgentBase patternAgent, PatternInfo patternInfo, CameraDisplay cameraDisplay, FovInfo fovInfo)
        {
            _patternAgent = patternAgent;
            _patternInfo = patternInfo;
            _cameraDisplay = cameraDisplay;
            _fovInfo = fovInfo;
        }
    }
}
