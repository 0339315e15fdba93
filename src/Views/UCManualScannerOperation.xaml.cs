/*
 * Drives manual scanner operation. The view hosts one camera view and runs live images only while
 * it is visible. Its view model bundles scanner motion and laser control view models and manages a
 * single field-selection window. That window opens from a command or from a child-image-setting
 * event from Cam0, and a window that is already open is closed first. IsManualStatus follows
 * equipment status changes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Aurora;
using Aurora.Api;
using System.Reactive.Linq;
using System.Windows.Threading;
using Aurora.View;
using VisionCommon;
using VisionUI;
using VisionUI.Camera;

namespace WeldingCommon.Views
{
    /// <summary>
    /// UCManualScannerOperation.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCManualScannerOperation : UserControl
    {
        private UCManualScannerOperationViewModel _ViewModel;

        public UCManualScannerOperation(UCManualScannerOperationViewModel viewModel)
        {
            InitializeComponent();
            _ViewModel = viewModel;
            this.DataContext = _ViewModel;

            CreateScannerCameraView();
        }

        private void CreateScannerCameraView()
        {

            // This guard keeps repeated calls from adding a second camera view to the grid.
            if (gridScannerCameraView.Children.Count != 0) return;

            // Only the first FOV info is used. If there is none, the grid stays empty.
            var info = VisionRecipeManager.GetFovInfos().FirstOrDefault();
            if (info != null)
            {
                var cameraView = IpViewManager.CreateCameraView(info, eDisplayType.Manual);
                this.gridScannerCameraView.Children.Add(cameraView);
            }
        }

        /// <summary>
        /// Live capture for the Manual display type runs only while the control is visible, and
        /// hiding the control stops live on all cameras.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var isVisible = (bool)e.NewValue;

            if (isVisible)
            {
                CameraUcManager.Instance.StartLiveAll(eDisplayType.Manual);
            }
            else
            {
                CameraUcManager.Instance.StopLiveAll();
            }
        }
    }
    public class UCManualScannerOperationViewModel : NotifyPropertyChangedBase
    {
        private readonly IAuroraEnvironment _Aurora;
        private readonly Logger Log = new Logger("UCManualScannerOperationViewModel");

        #region NotifyProperty
        public ICommand CMD_ShowSelectFieldWindow { get; }
        public UCScannerMotionViewModel ScannerMotionViewModel { get; }

        public UCScannerLaserControlViewModel ScannerLaserControlViewModel { get; }

        private WDSelectScoutField _SelectFieldWindow = null;

        /// <summary>
        /// Starts as true until the first equipment status event arrives.
        /// </summary>
        private bool _IsManualStatus  = true;
        public bool IsManualStatus
        {
            get { return _IsManualStatus; }
            set => SetProperty(ref this._IsManualStatus, value);
        }

        #endregion

        public UCManualScannerOperationViewModel(IAuroraEnvironment aurora, string scannerId, bool isUseMarkingOntheFly = false)
        {
            _Aurora = aurora;

            this.CMD_ShowSelectFieldWindow = new DelegateCommand(PerformCmdShowSelectFieldWindow, CanShowSelectFieldWindow);
            this.ScannerMotionViewModel = new UCScannerMotionViewModel(_Aurora, scannerId);
            this.ScannerLaserControlViewModel = new UCScannerLaserControlViewModel(_Aurora, scannerId, isUseMarkingOntheFly);

            // Events from cameras other than Cam0 are filtered out. A matching event reopens the
            // field-selection window even when one is already open, bypassing the command's check.
            VisionEnv.AuroraEnv.EventObservable.AsObservable(VisionEventId.SAVE_CHILD_IMAGE_SETTING)
                .Where(x => x.From == eCamId.Cam0.ToString())
                .Subscribe((msg) => ShowSelectFieldWindow(msg));

            _Aurora.EventObservable.AsObservable("EventEquipmentStatusChange")
              .Subscribe(x =>
              {
                  // The event payload is ignored, and the current equipment status is read
                  // instead.
                  IsManualStatus =  Status.EquipmentStatus == eEqpStatus.Manual;
              });
        }
        /// <summary>
        /// The command is enabled only while no field-selection window is open. The window's Closed
        /// handler sets the field back to null.
        /// </summary>
        private bool CanShowSelectFieldWindow(object o)
        {
            return _SelectFieldWindow == null;
        }
        private void PerformCmdShowSelectFieldWindow(object o)
        {
            ShowSelectFieldWindow(null);
        }

        /// <summary>
        /// The body runs synchronously on the UI dispatcher, so the event subscription and the
        /// command can both call it. An open window is closed and replaced. The new window's Closed
        /// handler clears the field, which makes the command available again.
        /// </summary>
        private void ShowSelectFieldWindow(EventMessage msg)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (_SelectFieldWindow != null)
                    {
                        _SelectFieldWindow.Closed -= (sender, _) =>
                        {
                            _SelectFieldWindow = null;
                        };
                        _SelectFieldWindow.Close();
                        _SelectFieldWindow = null;
                    }
                    _SelectFieldWindow = new WDSelectScoutField(_Aurora) { Owner = Application.Current.MainWindow };
                    _SelectFieldWindow.Closed += (sender, _) =>
                    {
                        _SelectFieldWindow = null;
                    };
                    _SelectFieldWindow.Show();
                });
            }
            catch (Exception e)
            {

            }

        }
    }
}
