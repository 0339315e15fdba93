/*
 * Builds the auto-run screen: a camera view for the recipe's first field of view, next to the main
 * page's scanner canvas hosted through a WinForms host. The camera view is created once, in the
 * constructor. The canvas is scaled to fit, docked left and placed in the host both on load and
 * each time the control becomes visible. Visibility also switches live camera feeds on and off.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using CoreUnit.Scanner.UserControl.ScannerCanvas;
using MilUI;
using VisionCommon;
using VisionUI;
using VisionUI.Camera;
using WeldingCommon.Utils;

namespace WeldingCommon.Views
{
    /// <summary>
    /// UCCommonAutoRun.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCCommonAutoRun : UserControl
    {
        public UCCommonAutoRun()
        {
            InitializeComponent();
            CreateAutoRunCameraView();
        }

        private void CreateAutoRunCameraView()
        {
            // This guard keeps a second call from adding a second camera view.
            if (gridCommonAutoRunCameraView.Children.Count == 0)
            {
                FovInfo firstFovInfo = VisionRecipeManager.GetFovInfos().FirstOrDefault();
                // If the recipe has no field-of-view entries, the grid stays empty.
                if (firstFovInfo != null)
                {
                    CameraView cameraView = IpViewManager.CreateCameraView(firstFovInfo, eDisplayType.AutoRun);
                    gridCommonAutoRunCameraView.Children.Add(cameraView);
                }
            }
        }

        private void WindowsFormsHost_Loaded(object sender, RoutedEventArgs e)
        {
            var scannerCanvas = CommonHelper.GetMainPage().ScannerCanvasCtrlAutoPage;

            scannerCanvas.Canvas.CommandScaleToFit();
            scannerCanvas.Dock = System.Windows.Forms.DockStyle.Left;

            windowsFormsHost.Child = scannerCanvas;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool visible = (bool)e.NewValue;

            if (visible)
            {
                var scannerCanvas = CommonHelper.GetMainPage().ScannerCanvasCtrlAutoPage;

                scannerCanvas.Canvas.CommandScaleToFit();
                scannerCanvas.Dock = System.Windows.Forms.DockStyle.Left;
                // This repeats the setup done on load, so the canvas is placed in this host each
                // time the control is shown.
                windowsFormsHost.Child = scannerCanvas;

                CameraUcManager.Instance.StartLiveAll(eDisplayType.AutoRun);
            }
            else
            {
                // StopLiveAll takes no display type, unlike the start call.
                CameraUcManager.Instance.StopLiveAll();
            }
        }


    }
}
