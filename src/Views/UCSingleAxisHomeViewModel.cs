/*
 * Lets the user pick one of two named motors, home or stop it, and watch its servo and homing
 * state. A DispatcherTimer polls the selected motor every 100 ms, but only while
 * CMD_VisibleChanged last received true. Each tick writes the servo flag, its text, and a progress
 * value of 0 or 100. Every motor access goes through GetComboSelectedBaseMotor, which looks the
 * device up by the selected ID, so changing the selection redirects polling and commands on the
 * next call.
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
    internal class UCSingleAxisHomeViewModel : NotifyPropertyChangedBase
    {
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

        private bool _bMotorServoOnOffStatus;
        public bool bMotorServoOnOffStatus
        {
            get => _bMotorServoOnOffStatus;
            set => SetProperty(ref _bMotorServoOnOffStatus, value);
        }

        private string _strMotorServoOnOffStatus;
        public string strMotorServoOnOffStatus
        {
            get => _strMotorServoOnOffStatus;
            set => SetProperty(ref _strMotorServoOnOffStatus, value);
        }

        /// <summary>
        /// Only 0 or 100 here. It is 100 while the motor reports homing complete, and 0 otherwise
        /// or right after a home command is issued.
        /// </summary>
        private int _ProgressStatus;
        public int ProgressStatus
        {
            get => _ProgressStatus;
            set => SetProperty(ref _ProgressStatus, value);
        }
        private readonly IDeviceManager _DeviceManager;
        private readonly DispatcherTimer _MonitorTimer;
        /// <summary>
        /// Cleared by every successful tick, so a later failure is reported again.
        /// </summary>
        private bool _MonitorErrorShown;

        public ICommand CMD_VisibleChanged { get; }
        public ICommand CMD_IncreaseComboMotorID { get; }
        public ICommand CMD_DecreaseComboMotorID { get; }
        public ICommand CMD_Home { get; }
        public ICommand CMD_Stop { get; }

        internal UCSingleAxisHomeViewModel(IAuroraEnvironment aurora)
        {
            _DeviceManager = aurora.DeviceManager;

            // The selection starts on the first entry. These strings are used directly as
            // device-manager keys.
            MotorIDList = new List<string>() { "Welding Y1", "Welding Z" };
            SelectedMotorID = MotorIDList[0];

            CMD_VisibleChanged = new DelegateCommand(VisibleChanged);
            CMD_IncreaseComboMotorID = new DelegateCommand(PerformCmdIncreaseComboMotorID);
            CMD_DecreaseComboMotorID = new DelegateCommand(PerformCmdDecreaseComboMotorID);
            CMD_Home = new DelegateCommand(PerformCmdMotorHome);
            CMD_Stop = new DelegateCommand(PerformCmdMotorStop);

            _MonitorTimer = new DispatcherTimer();
            _MonitorTimer.Tick += OnMonitoring;
            // The timer is created stopped. Nothing polls until VisibleChanged receives true.
            _MonitorTimer.Interval = TimeSpan.FromMilliseconds(100);
        }

        private void PerformCmdIncreaseComboMotorID(object obj)
        {
            try
            {
                // Clamps instead of wrapping. With two entries, index 0 goes to 1 and index 1
                // stays 1. A selection missing from the list gives -1, which steps to 0.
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
                // Index 1 goes to 0. Index 0, or -1 for a missing selection, clamps to 0. Any
                // exception, such as indexing an empty list, is swallowed and leaves the selection
                // unchanged.
                int index = MotorIDList.IndexOf(SelectedMotorID);
                if (index < 1) index = 0;
                else index--;

                SelectedMotorID = MotorIDList[index];
            }
            catch { }
        }

        private void VisibleChanged(object obj)
        {
            // Unboxes the command parameter directly, so the view must pass a bool.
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
            // Yields null when the device is not a BaseMotor. Every caller treats that as "no
            // motor".
            return _DeviceManager[SelectedMotorID] as BaseMotor;
        }
        private void OnMonitoring(object sender, EventArgs e)
        {

            try
            {
                var baseMotor = GetComboSelectedBaseMotor();
                // A missing motor is reported as servo off with progress 0.
                if (baseMotor != null)
                {
                    bMotorServoOnOffStatus = baseMotor.IsServoOn();
                    if (baseMotor.IsHomeCompleted())
                    {
                        ProgressStatus = 100;
                    }
                    else
                    {
                        ProgressStatus = 0;
                    }
                }
                else
                {
                    bMotorServoOnOffStatus = false;
                    ProgressStatus = 0;
                }

                // Derived after the flag is set on this tick, so the text always matches it.
                if (bMotorServoOnOffStatus)
                {
                    strMotorServoOnOffStatus = "Servo On";
                }
                else
                {
                    strMotorServoOnOffStatus = "Servo Off";
                }
                _MonitorErrorShown = false;
            }
            catch (Exception ex)
            {
                // Runs every 100 ms, so a persistent error is shown once until a poll succeeds again.
                if (!_MonitorErrorShown)
                {
                    _MonitorErrorShown = true;
                    MessageBox.Show(ex.Message);
                }
            }
        }

        private void PerformCmdMotorHome(object obj)
        {
            try
            {
                var baseMotor = GetComboSelectedBaseMotor();
                // With no motor the command returns without any message.
                if (baseMotor == null) return;

                // Progress is reset after the home call returns. The next tick sets it to 100 once
                // the motor reports homing complete, but only while the timer runs.
                baseMotor.Home();
                ProgressStatus = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void PerformCmdMotorStop(object obj)
        {
            try
            {
                var baseMotor = GetComboSelectedBaseMotor();
                if (baseMotor == null) return;

                // Unlike polling, a failure here shows a message box on every attempt.
                baseMotor.Stop();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


    }
}
