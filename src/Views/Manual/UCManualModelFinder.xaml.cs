/*
 * Hosts the camera view and pattern list for the first FOV recipe on a manual pattern-finding
 * screen. Each time the control becomes visible it disposes the previous children, re-reads the
 * FOV info, builds a fresh camera view and then a pattern list bound to that view; when hidden it
 * stops all live camera feeds. The tree handler keeps each FileSystemItem's IsSelected flag in
 * step with the view model's SelectedItem, and setting IsSelected to true on an image file starts
 * that image's load.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VisionCommon;
using VisionUI;
using VisionUI.Pattern;
using MilUI;
using VisionUI.Camera;

namespace WeldingCommon.Views.Manual
{
    public partial class UCManualModelFinder : UserControl
    {
        /// <summary>
        /// Also set as DataContext; the tree handler reads it back through DataContext rather than
        /// this field.
        /// </summary>
        private UCManualModelFinderViewModel _ViewModel;
        /// <summary>
        /// Starts as the first FOV recipe, or null when there is none, and is refreshed on every
        /// show before any view is built from it.
        /// </summary>
        private FovInfo _FovInfo;
        /// <summary>
        /// The camera view built most recently, passed to the pattern list view model so that both
        /// work on the same display.
        /// </summary>
        private UserControl _cameraView;

        public UCManualModelFinder(UCManualModelFinderViewModel viewModel)
        {
            InitializeComponent();
            _ViewModel = viewModel;
            DataContext = _ViewModel;
            _FovInfo = VisionRecipeManager.GetFovInfos().FirstOrDefault();
        }

        private void CreateScannerCameraView()
        {
            if (gridScannerCameraView.Children.Count == 0)
            {
                FovInfo fovInfo = VisionRecipeManager.GetFovInfos().FirstOrDefault();
                if (fovInfo != null)
                {
                    _cameraView = IpViewManager.CreateCameraView(fovInfo, eDisplayType.FOV);
                    gridScannerCameraView.Children.Add(_cameraView);
                }
            }
        }

        private void uc_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool value = (bool)e.NewValue;
            if (value)
            {
                // The order matters: clearing first stops views piling up on repeated shows, the
                // refresh must come before the camera view is built from _FovInfo, and the pattern
                // list needs the new _cameraView.
                Dispose();
                RefreshVisionRecipes();
                CreateCameraView();
                CreatePatternListView();
            }
            else
            {
                // Hiding only stops live feeds; the child views stay until the next show disposes
                // them.
                CameraUcManager.Instance.StopLiveAll();
            }
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var viewModel = DataContext as UCManualModelFinderViewModel;
            // The view model's selection can differ from the tree's old item when the
            // Previous/Next commands have moved it, so both are cleared.
            FileSystemItem oldItem = (FileSystemItem)viewModel.SelectedItem;
            if (oldItem != null) oldItem.IsSelected = false;

            FileSystemItem newItem = e.NewValue as FileSystemItem;

            if (newItem != null)
            {
                // Setting IsSelected to true makes an image file publish its load request.
                newItem.IsSelected = true; 
                viewModel.SelectedItem = newItem;
            }

            FileSystemItem beforeItem = e.OldValue as FileSystemItem;
            if (beforeItem != null)
            {
                beforeItem.IsSelected = false;
            }
        } 

        private void RefreshVisionRecipes()
        {
            // The current FovInfo is passed in and replaced by the returned instance, so later
            // views see reloaded recipe data.
            _FovInfo = VisionRecipeManager.GetFovInfo(_FovInfo);
        }

        private void CreateCameraView()
        {
            _cameraView = IpViewManager.CreateCameraView(_FovInfo, eDisplayType.FOV);
            gridScannerCameraView.Children.Add(_cameraView);
        }

        private void CreatePatternListView()
        {
            PatternListView patternView = new PatternListView(_FovInfo);
            FovPatternListViewModel patternViewModel = IpViewManager.CreateFovPatternListViewModel(_FovInfo, _cameraView);

            patternView.DataContext = patternViewModel;

            gridPatternListView.Children.Add(patternView);
        }

        private void Dispose()
        {
            // Each camera view is handed to IpViewManager for disposal before the grid is cleared.
            foreach (var cameraView in gridScannerCameraView.Children)
            {
                if (cameraView is UserControl control)
                {
                    IpViewManager.DisposeCameraView(control);
                }
            }
            gridScannerCameraView.Children.Clear();

            foreach (var child in gridPatternListView.Children)
            {
                if (child is PatternListView patternView)
                {
                    patternView = null;
                }
            }
            gridPatternListView.Children.Clear(); 
        }

    }
}
