/*
 * Holds the selected motor ID for a position panel, with commands that step the selection through
 * a two-entry list and clamp at both ends. A visibility command starts and stops a 100 ms polling
 * timer, and a separate command handles saving. The view hands in a MotorStatusTableView after
 * construction through a property that raises change notification. Motor lookups go through
 * GetComboSelectedBaseMotor, keyed by the selected ID.
 */
using Aurora;
using Aurora.Api;
using Aurora.Api.Devices;
using Aurora.Api.Manager;
using Aurora.View;
using AuroraUIComponent.UserControls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace WeldingCommon.Views
{
    internal class UCSingleAxisPositionViewModel : NotifyPropertyChangedBase
    {
        private readonly IDeviceManager _DeviceManager;
        private readonly DispatcherTimer _MonitorTimer;
        private bool _MonitorErrorShown;

        private List<string> _MotorIDList;
        public List<string> MotorIDList
        {
            get => _MotorIDList;
            set => SetProperty(ref _MotorIDList, value);
        }

        private string _SelectedMotorID;
        public string SelectedMotorID
        {
            get => _SelectedMotorID;
            set => SetProperty(ref _SelectedMotorID, value);
        }

        private MotorStatusTableView _UCMotorStatusTable;
        /// <summary>
        /// Assigned by the view after construction, so setting it through SetProperty notifies any
        /// bindings on the table reference.
        /// </summary>
        public MotorStatusTableView UCMotorStatusTable
        {
            get => _UCMotorStatusTable;
            set => SetProperty(ref _UCMotorStatusTable, value);
        }

        public ICommand CMD_VisibleChanged { get; }
        public ICommand CMD_IncreaseComboMotorID { get; }
        public ICommand CMD_DecreaseComboMotorID { get; }
        public ICommand CMD_MotorSave { get; }
        internal UCSingleAxisPositionViewModel(IAuroraEnvironment aurora)
        {

            _DeviceManager = aurora.DeviceManager;

            MotorIDList = new List<string>() { "Welding Y1", "Welding Z" };
            SelectedMotorID = MotorIDList[0];

            CMD_VisibleChanged = new DelegateCommand(VisibleChanged);
            CMD_IncreaseComboMotorID = new DelegateCommand(PerformCmdIncreaseComboMotorID);
            CMD_DecreaseComboMotorID = new DelegateCommand(PerformCmdDecreaseComboMotorID);
            CMD_MotorSave = new DelegateCommand(PerformCmdMotorSave);

            _MonitorTimer = new DispatcherTimer();
            _MonitorTimer.Tick += OnMonitoring;
            // The timer is created stopped. Polling begins only after VisibleChanged receives
            // true.
            _MonitorTimer.Interval = TimeSpan.FromMilliseconds(100);
        }

        public void InitMotorStatusTableProperties()
        {
        }

        private void VisibleChanged(object obj)
        {
            // The command parameter must be a bool; it is unboxed directly.
            bool isVisible = (bool)obj;
            if (isVisible)
            {
                _MonitorTimer.Start();
            }
            else
            {
                _MonitorTimer.Stop();
            }
        }

        private void OnMonitoring(object sender, EventArgs e)
        {
            try
            {
                var baseMotor = GetComboSelectedBaseMotor();
                if (baseMotor != null)
                {

                }
                _MonitorErrorShown = false;
            }
            catch (Exception ex)
            {
                // Runs every 100 ms, so a persistent error is shown once until a poll succeeds again.
                if (_MonitorErrorShown) return;
                _MonitorErrorShown = true;
                MessageBox.Show(ex.Message);
            }
        }

        private void PerformCmdIncreaseComboMotorID(object obj)
        {
            try
            {
                // With two entries, index 0 goes to 1 and index 1 stays 1. A missing selection
                // (-1) moves to 0.
                int index = MotorIDList.IndexOf(SelectedMotorID);
                if (index < MotorIDList.Count - 1) index++;
                else index = MotorIDList.Count - 1;

                SelectedMotorID = MotorIDList[index];
            }
            catch { }
        }

        private void PerformCmdDecreaseComboMotorID(object obj)
        {
            try
            {
                // Index 1 goes to 0, and 0 or -1 clamps to 0. Exceptions are swallowed without
                // changing the selection.
                int index = MotorIDList.IndexOf(SelectedMotorID);
                if (index < 1) index = 0;
                else index--;

                SelectedMotorID = MotorIDList[index];
            }
            catch { }
        }

        private void PerformCmdMotorSave(object obj)
        {
            try
            {
            }
            catch { }
        }

        private BaseMotor GetComboSelectedBaseMotor()
        {
            // Returns null when the device is not a BaseMotor.
            return _DeviceManager[SelectedMotorID] as BaseMotor;
        }
    }
}
