/*
 * Hosts the power calibration view: it creates its view model as data context, fills the
 * output-control combo box with three fixed choices, and forwards combo, slider and text changes
 * to the view model as the combo's selected index.
 */
using Aurora;
using Aurora.Api;
using Aurora.View;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;



namespace WeldingCommon.Views
{
    /// <summary>
    /// Interaction logic for UCPowerCalibration.xaml
    /// </summary>
    public partial class UCPowerCalibration : UserControl
    {
        private readonly UCPowerCalibrationViewModel _Viewmodel;

        public UCPowerCalibration(IAuroraEnvironment aurora)
        {
            InitializeComponent();
            _Viewmodel = new UCPowerCalibrationViewModel(aurora);
            this.DataContext = _Viewmodel;


            // This order fixes the index the handlers pass on: 0 Index Percentage, 1 Analog
            // Voltage, 2 Power Watt.
            List<string> tmpOutputControl = new List<string>() { "Index Percentage", "Analog Voltage", "Power Watt" };
            comboOutputControl.Items.Clear();
            foreach (string item in tmpOutputControl)
                comboOutputControl.Items.Add(item);
            _Viewmodel.cbOutputControl = comboOutputControl.Items[0] as string;
        }

        private void comboOutputControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _Viewmodel.ComboBoxIndexChanged(comboOutputControl.SelectedIndex);
        }


        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Only the selected output mode is passed; the new slider value in e is not forwarded.
            _Viewmodel.SlinderValueChanged(comboOutputControl.SelectedIndex);
        }

        private void ControlValueChanged(object sender, TextChangedEventArgs e)
        {
            _Viewmodel.ControlValueChanged(comboOutputControl.SelectedIndex);
        }


    }
}
