/*
 * Code-behind for a scanner calibration screen. It shows a camera view for the first field of view
 * from VisionRecipeManager, builds a pattern list each time the control becomes visible, and
 * mirrors the correction grid's selected rows into the view model. Hiding the control stops every
 * live camera and removes the pattern list, so alternating show and hide leaves one pattern list
 * at a time. Double-clicking a row calls the view model's MoveScanner.
 */
using AuroraUIComponent.Util;
using MilUI;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VisionCommon;
using VisionUI;
using VisionUI.Camera;
using VisionUI.Pattern;

namespace WeldingCommon.Views
{
    /// <summary>
    /// UCScannerCalibration.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCScannerCalibration : UserControl
    {
        private UCScannerCalibrationViewModel _ViewModel;
        /// <summary>
        /// The first field of view; it is refreshed on each show and handed to the pattern list.
        /// </summary>
        private FovInfo _FovInfo;
        /// <summary>
        /// Created once and passed to every pattern list view model built on later shows.
        /// </summary>
        private UserControl _CameraView;

        public UCScannerCalibration(UCScannerCalibrationViewModel viewModel)
        {
            InitializeComponent();

            _ViewModel = viewModel;
            DataContext = _ViewModel;

            // Init Screen
            _FovInfo = VisionRecipeManager.GetFovInfos().FirstOrDefault();

            CreateCalibrationCameraView();
        }

        /// <summary>
        /// Builds the camera view only while the grid is empty and a field of view exists;
        /// otherwise _CameraView stays null.
        /// </summary>
        private void CreateCalibrationCameraView()
        {
            if (gridCalibrationCameraView.Children.Count == 0)
            {
                var fovInfo = VisionRecipeManager.GetFovInfos().FirstOrDefault();
                if (fovInfo != null)
                {
                    _CameraView = IpViewManager.CreateCameraView(fovInfo, eDisplayType.CalibrationView);
                    gridCalibrationCameraView.Children.Add(_CameraView);
                }
            }
        }

        /// <summary>
        /// Showing refreshes the recipe and adds a new pattern list; hiding stops all live images
        /// and clears the pattern grid.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isVisible = (bool)e.NewValue;
            if (isVisible)
            {
                RefreshVisionRecipes();
                CreatePatternListView();
            }
            else
            {
                CameraUcManager.Instance.StopLiveAll();
                Dispose();
            }
        }

        private void RefreshVisionRecipes()
        {
            _FovInfo = VisionRecipeManager.GetFovInfo(_FovInfo);
        }

        private void CreatePatternListView()
        {
            PatternListView patternListView = new PatternListView(_FovInfo);
            FovPatternListViewModel viewModel = IpViewManager.CreateFovPatternListViewModel(
                _FovInfo,
                _CameraView);

            patternListView.DataContext = viewModel;
            gridPatternListView.Children.Add(patternListView);
        }

        private void Dispose()
        {
            foreach (var obj in gridPatternListView.Children)
            {
                PatternListView patternView = obj as PatternListView;
                if (patternView != null)
                {
                    patternView = null;
                }
            }
            // Clearing the children lets the next show add a single fresh pattern list instead of
            // stacking a second one.
            gridPatternListView.Children.Clear();
        }

        /// <summary>
        /// Commits the edit and refreshes rows only when the clipboard paste reports success.
        /// </summary>
        private void PasteCommand_Executed_VisionCorrectionList(object sender, ExecutedRoutedEventArgs e)
        {
            if (DataGridUtil.PasteFromClipboard(GridEditorVisionCorrectionList))
            {
                GridEditorVisionCorrectionList.CommitEdit();
                GridEditorVisionCorrectionList.Items.Refresh();
            }
        }

        #region Editor Recipe

        /// <summary>
        /// Keeps SelectedVisionCorrectionList in step with the grid. Removed cells are handled
        /// before added ones, and the Contains check stops a row from being added once per selected
        /// cell.
        /// </summary>
        private void GridEditorVisionCorrectionList_SelectedCellsChanged(
            object sender,
            SelectedCellsChangedEventArgs e)
        {
            if (_ViewModel != null)
            {
                DataGrid dataGrid = sender as DataGrid;
                _ViewModel.SelectedIndex = dataGrid.SelectedIndex;

                foreach (var removedItem in e.RemovedCells)
                {
                    if (removedItem.Item is CorrectionUnit)
                    {
                        // UnSelected Object를 SelectedObject 목록에서 제거
                        _ViewModel.SelectedVisionCorrectionList.Remove(removedItem.Item as CorrectionUnit);
                    }
                }

                foreach (var addedItem in e.AddedCells)
                {
                    if (addedItem.Item is CorrectionUnit)
                    {
                        // Selected Object를 SelectedObject 목록에 추가
                        var correctionUnit = addedItem.Item as CorrectionUnit;
                        if (_ViewModel.SelectedVisionCorrectionList.Contains(correctionUnit) == false)
                        {
                            _ViewModel.SelectedVisionCorrectionList.Add(correctionUnit);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tests the control's own IsVisible; when the control is hidden, both the view model list
        /// and the grid's cell selection are cleared.
        /// </summary>
        private void GridEditorVisionCorrectionList_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible == false)
            {
                _ViewModel.SelectedVisionCorrectionList.Clear();
                GridEditorVisionCorrectionList.UnselectAllCells();
            }
        }

        /// <summary>
        /// Escape clears the selection whether the sender is a DataGrid or a ListBox.
        /// </summary>
        private void GridEditorVisionCorrectionList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                DataGrid grid = sender as DataGrid;
                if (grid != null)
                {
                    grid.SelectedItem = null;
                }

                ListBox listBox = sender as ListBox;
                if (listBox != null)
                {
                    listBox.SelectedItem = null;
                }
            }
        }

        /// <summary>
        /// Calls the view model's MoveScanner, whose SelectedIndex was last set by the selection
        /// handler above.
        /// </summary>
        private void GridEditorVisionCorrectionList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            _ViewModel.MoveScanner();
        }
        #endregion
    }
}
