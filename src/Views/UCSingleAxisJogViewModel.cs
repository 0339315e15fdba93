/*
 * Lets the user pick one of two named motors, jog it in either direction, or stop it. Both jog
 * commands share one handler: the bool command parameter picks the direction, and the velocity is
 * read from the JogUnitPanel control that the view hands in after construction.
 * InitJogUnitPanelProperties sets that panel's presets. A 100 ms timer runs only while visibility
 * was last reported true, and each command finds the motor through the selected ID.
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
    internal class UCSingleAxisJogViewModel : NotifyPropertyChangedBase
    {
        private readonly IDeviceManager _DeviceManager;
        private readonly DispatcherTimer _MonitorTimer;
        private bool _MonitorErrorShown;
        /// <summary>
        /// A plain public field assigned by the view. PerformCmdMotorJog reads JogVelocity from it
        /// on every jog.
        /// </summary>
        public JogUnitPanel JogUnitPanel;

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

        public ICommand CMD_VisibleChanged { get; }
        public ICommand CMD_IncreaseComboMotorID { get; }
        public ICommand CMD_DecreaseComboMotorID { get; }
        public ICommand CMD_MinusJog { get; }
        public ICommand CMD_PlusJog { get; }
        public ICommand CMD_Stop { get; }

        internal UCSingleAxisJogViewModel(IAuroraEnvironment aurora)
        {
            _DeviceManager = aurora.DeviceManager;

            MotorIDList = new List<string>() { "Welding Y1", "Welding Z" };
            SelectedMotorID = MotorIDList[0];

            CMD_VisibleChanged = new DelegateCommand(VisibleChanged);
            CMD_IncreaseComboMotorID = new DelegateCommand(PerformCmdIncreaseComboMotorID);
            CMD_DecreaseComboMotorID = new DelegateCommand(PerformCmdDecreaseComboMotorID);
            CMD_MinusJog = new DelegateCommand(PerformCmdMotorJog);
            // Both commands share one handler, so the command parameter alone decides the
            // direction.
            CMD_PlusJog = new DelegateCommand(PerformCmdMotorJog);
            CMD_Stop = new DelegateCommand(PerformCmdMotorStop);

            _MonitorTimer = new DispatcherTimer();
            _MonitorTimer.Tick += OnMonitoring;
            // The timer is created stopped and is started only by VisibleChanged(true).
            _MonitorTimer.Interval = TimeSpan.FromMilliseconds(100);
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
                int index = MotorIDList.IndexOf(SelectedMotorID);
                // Clamps at the last entry with no wrap-around. A selection missing from the list
                // (-1) moves to index 0.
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
                int index = MotorIDList.IndexOf(SelectedMotorID);
                // Clamps at the first entry. Exceptions are swallowed and the selection stays as
                // it was.
                if (index < 1) index = 0;
                else index--;

                SelectedMotorID = MotorIDList[index];
            }
            catch { }
        }

        private void PerformCmdMotorJog(object obj)
        {
            // true gives +1 and false gives -1. This line and the velocity read sit outside the
            // try block, so a non-bool parameter or an unset panel throws out of the command.
            int direction = (bool)obj ? 1 : -1;
            double velocity = JogUnitPanel.JogVelocity;

            // Failures from the jog call itself are swallowed silently, unlike Stop, which shows a
            // message box.
            try
            {
                var baseMotor = GetComboSelectedBaseMotor();
                if (baseMotor != null)
                {
                    baseMotor.Jog(direction, velocity);
                }
            }
            catch { }
        }

        private void PerformCmdMotorStop(object obj)
        {
            try
            {
                var baseMotor = GetComboSelectedBaseMotor();
                if (baseMotor != null)
                {
                    baseMotor.Stop();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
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

        private BaseMotor GetComboSelectedBaseMotor()
        {
            // Null when the device is not a BaseMotor, which makes Jog and Stop do nothing.
            return _DeviceManager[SelectedMotorID] as BaseMotor;
        }

        public void InitJogUnitPanelProperties()
        {
            if (JogUnitPanel == null) return;

            // Presets for the panel's three speed choices (0.1, 1.0 and 5.0) and a step of 1.0, in
            // the motor's own units.
            JogUnitPanel.LowVelocity = 0.1;
            JogUnitPanel.MidVelocity = 1.0;
            JogUnitPanel.HighVelocity = 5.0;
            JogUnitPanel.JogStep = 1.0;
        }
    }
}
