/*
 * Code-behind for a WPF user control whose data grid of cross-line coordinates is bound to the
 * view model given to the constructor. Grid events are passed to that view model. A double-click
 * asks it to redraw intersections for the selected row, and the row delete button and the Delete
 * key remove the selected row by index. Cell selection changes keep its
 * SelectedVisionCrossLineCoordinateList in step with the grid. Hiding the control clears both that
 * list and the grid's selection.
 */
using AuroraUIComponent.Util;
using VisionCommonUI;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Point = System.Windows.Point;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using VisionCalibrator;
using VisionCommon;
using Hermes;
using Aurora.Api;

namespace WeldingCommon.Views
{   
    /// <summary>
    /// UCCameraPixelResolution.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCCameraPixelResolution : UserControl
    {
        /// <summary>
        /// Set once in the constructor and read by each event handler below.
        /// </summary>
        private UCCameraPixelResolutionViewModel _ViewModel;
        
        public UCCameraPixelResolution(UCCameraPixelResolutionViewModel viewModel)
        {
            InitializeComponent();

            _ViewModel = viewModel;
            // DataContext is the same instance, so XAML bindings and these handlers work on one
            // view model.
            DataContext = _ViewModel;
        }

        private void GridEditorVisionCrossLineCoordinateList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // SelectedIndex is -1 when no row is selected, and that value is passed on as it is.
            _ViewModel.ReDrawIntersections(GridEditorVisionCrossLineCoordinateList.SelectedIndex);
        }

        private void GridEditorVisionCrossLineCoordinateList_RowDeleteClick(object sender, RoutedEventArgs e)
        {
            _ViewModel.DataGridItemDelete(GridEditorVisionCrossLineCoordinateList.SelectedIndex);
        }

        private void PasteCommand_Executed_VisionCrossLineCoordinateList(object sender, ExecutedRoutedEventArgs e)
        {
            // The grid is committed and refreshed only when the paste utility reports success;
            // Items.Refresh re-reads the bound rows so pasted values appear.
            if (DataGridUtil.PasteFromClipboard(GridEditorVisionCrossLineCoordinateList))
            {
                GridEditorVisionCrossLineCoordinateList.CommitEdit();
                GridEditorVisionCrossLineCoordinateList.Items.Refresh();
            }
        }

        private void GridEditorVisionCrossLineCoordinateList_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (_ViewModel != null)
            {
                // Removed cells are handled before added cells, so an item that is deselected and
                // reselected within one change stays in the list.
                foreach (DataGridCellInfo removeCell in e.RemovedCells)
                {
                    if (removeCell.Item is UCCameraPixelResolutionViewModel.CrossCoordinate)
                    {
                        _ViewModel.SelectedVisionCrossLineCoordinateList.Remove(removeCell.Item as UCCameraPixelResolutionViewModel.CrossCoordinate);
                    }
                }

                foreach (DataGridCellInfo addCell in e.AddedCells)
                {
                    if (addCell.Item is UCCameraPixelResolutionViewModel.CrossCoordinate)
                    {
                        UCCameraPixelResolutionViewModel.CrossCoordinate item = addCell.Item as UCCameraPixelResolutionViewModel.CrossCoordinate;
                        // A row gives one AddedCells entry per selected cell, so this check keeps
                        // each item in the list only once when several of its cells are selected.
                        if (!_ViewModel.SelectedVisionCrossLineCoordinateList.Contains(item))
                        {
                            _ViewModel.SelectedVisionCrossLineCoordinateList.Add(item);
                        }
                    }
                }
            }
        }

        private void GridEditorVisionCrossLineCoordinateList_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The event fires on both show and hide; only hiding clears the selection, so the
            // control shows again with nothing selected.
            if (this.IsVisible == false)
            {
                _ViewModel.SelectedVisionCrossLineCoordinateList.Clear();
                GridEditorVisionCrossLineCoordinateList.UnselectAllCells();
            }
        }

        private void GridEditorVisionCrossLineCoordinateList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                DataGrid dataGrid = sender as DataGrid;
                if (dataGrid != null)
                {
                    dataGrid.SelectedItem = null;
                }

                // The handler accepts a DataGrid or a ListBox sender; each as cast yields null for
                // the other type, so only the matching branch clears the selection.
                ListBox listBox = sender as ListBox;
                if (listBox != null)
                {
                    listBox.SelectedItem = null;
                }
            }
            else if (e.Key == Key.Delete)
            {
                _ViewModel.DataGridItemDelete(GridEditorVisionCrossLineCoordinateList.SelectedIndex);
            }
        }
    }
}
