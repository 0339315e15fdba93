/*
 * Code-behind for the power profile view. It creates the view model from the environment and
 * device id, makes it the DataContext, and forwards the selection changes of the profile list,
 * listbox and region list and property-grid edits to view-model update methods.
 */
using Aurora;
using Aurora.Api;
using Aurora.Api.Manager;
using Aurora.View;
using AuroraIO;
using AuroraLBAD;
using AuroraLight;
using AuroraLaserScanner;
using AuroraMotionBoard;
using AuroraPLC;
using AuroraPowerMeter;
using AuroraUIComponent.Chart;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OpenCvSharp;
using OpenCvSharp.WpfExtensions;
using SkiaSharp;
using System;
using System.Reactive;
using System.Security.RightsManagement;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.PropertyGrid;
using System.Runtime.CompilerServices;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Windows.Threading;

namespace WeldingCommon.Views
{
    /// <summary>
    /// UCPowerProfile.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCPowerProfile : UserControl
    {
        UCPowerProfileViewModel _ViewModel = null;

        public UCPowerProfile(IAuroraEnvironment aurora, string deviceId)
        {
            InitializeComponent();

            _ViewModel = new UCPowerProfileViewModel(aurora, deviceId);

            this.DataContext = _ViewModel;

            // The handler is wired to PropertyValueChanged despite its name, so it runs after each
            // property edit in the grid.
            propertyGrid.PropertyValueChanged += PropertyGrid_SelectedObjectChanged;
        }

        private void ProfileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when the selection is cleared, and that case is ignored.
            if (ProfileList.SelectedIndex < 0)
                return;
            int index = ProfileList.SelectedIndex;
            _ViewModel.UpdateListboxPowerProfile(index);

            // The listbox is updated before the chart is redrawn for the chosen profile.
            _ViewModel.UpdateChartPowerProfile();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Unlike the other handlers, this one does not filter a -1 index, so a cleared
            // selection is passed on.
            int nListboxItemIndex = ListboxProfileList.SelectedIndex;
            _ViewModel.UpdatePropertyGridPowerProfile(nListboxItemIndex);
        }

        private void PropertyGrid_SelectedObjectChanged(object sender, EventArgs e)
        {
            PropertyGrid grid = (PropertyGrid)sender;
            // The whole edited object, not the changed property, is handed to the chart update.
            object editedObject = grid.SelectedObject;

            _ViewModel.UpdateChartPowerProfile(editedObject);
        }

        private void RegionIDList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection (-1) does not trigger a record redraw.
            if (RegionIDList.SelectedIndex < 0)
                return;

            int index = RegionIDList.SelectedIndex;

            _ViewModel.UpdateChartRecord(index);
        }
    }
}
