/*
 * Drives the maintenance-key and door buttons of an operator panel through a PAIX IO device. A 500
 * ms timer reads two outputs to set the button labels and enforces two interlocks: any of four
 * emergency inputs turns the maintenance-key unlock output off, and the key-open input turns the
 * door-open output on. The two commands toggle those outputs, and neither acts while any emergency
 * input is on. The door toggle also requires the key-release input and does nothing while key-open
 * is on.
 */
using Aurora;
using Aurora.View;
using AuroraIO;
using AuroraIO.Vendor.PAIX;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace WeldingCommon.Views
{
    public class UCInformationPanelViewModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Looked up in the device manager by the id given to the constructor.
        /// </summary>
        protected IODevice _IO;

        private string _MaintKeyButton;
        private string _DoorReleaseButton;

        /// <summary>
        /// Started in the constructor and not stopped anywhere in this class.
        /// </summary>
        private readonly DispatcherTimer _MonitorTimer;

        public ICommand CMD_MaintKeyLock { get; set; }
        public ICommand CMD_DoorRelease { get; set; }

        public string MaintKeyButton { get => _MaintKeyButton; set => SetProperty(ref _MaintKeyButton, value); }
        public string DoorReleaseButton { get => _DoorReleaseButton; set => SetProperty(ref _DoorReleaseButton, value); }

        public UCInformationPanelViewModel(IAuroraEnvironment aurora, string DeviceId)
        {
            CMD_MaintKeyLock = new DelegateCommand(PerformCmdMaintKeyLock);
            CMD_DoorRelease = new DelegateCommand(PerformCmdDoorRelease);

            _IO = aurora.DeviceManager[DeviceId] as IODevice;

            _MonitorTimer = new DispatcherTimer();
            _MonitorTimer.Tick += OnMonitoring;
            _MonitorTimer.Interval = TimeSpan.FromMilliseconds(500);
            _MonitorTimer.Start();
        }

        private void OnMonitoring(object sender, EventArgs e)
        {
            // While the device is inactive no IO is touched, and the labels keep their last
            // values.
            if (_IO.IsActivated == false)
                return;

            try
            {
                // The label names the action a click will perform: an energised unlock output
                // shows "MaintKey Lock".
                bool MaintKeyActuatorStatus = _IO._iOUnit.ReadDoBit(Convert.ToInt32(PAIXIO.ePDOAddress.Operator_Console_MaintKey_Unlock));
                if (MaintKeyActuatorStatus == true)
                {
                    MaintKeyButton = "MaintKey Lock";
                }
                else
                {
                    MaintKeyButton = "MaintKey Release";
                }


                // The door label follows the same rule: an energised door-open output shows "Door
                // Lock".
                bool DoorActuatorStatus = _IO._iOUnit.ReadDoBit(Convert.ToInt32(PAIXIO.ePDOAddress.Operator_Console_Door_Open));
                if (DoorActuatorStatus == true)
                {
                    DoorReleaseButton = "Door Lock";
                }
                else
                {
                    DoorReleaseButton = "Door Release";
                }




                // True if any of the four emergency inputs is on; the || chain stops reading at
                // the first input that is on.
                bool emoDownStatus = _IO._iOUnit.ReadDiBit(Convert.ToInt32(PAIXIO.ePDIAddress.Vac_Exhaust_Emergency)) ||
                    _IO._iOUnit.ReadDiBit(Convert.ToInt32(PAIXIO.ePDIAddress.Vac_Gap_1_Emergency)) ||
                    _IO._iOUnit.ReadDiBit(Convert.ToInt32(PAIXIO.ePDIAddress.Vac_Gap_2_Emergency)) ||
                    _IO._iOUnit.ReadDiBit(Convert.ToInt32(PAIXIO.ePDIAddress.Operator_Console_Emergency));

                if (emoDownStatus == true)
                {
                    // Repeated every tick while the emergency lasts, so the unlock output cannot
                    // stay on during an emergency.
                    _IO._iOUnit.WriteDoBit(Convert.ToInt32(PAIXIO.ePDOAddress.Operator_Console_MaintKey_Unlock), false);
                }


                bool DoorOpen = _IO._iOUnit.ReadDiBit(Convert.ToInt32(PAIXIO.ePDIAddress.Operator_Console_Key_Open));

                if (DoorOpen == true)
                {
                    // The key-open input forces the door-open output on; the door command does
                    // nothing in this state.
                    _IO._iOUnit.WriteDoBit(Convert.ToInt32(PAIXIO.ePDOAddress.Operator_Console_Door_Open), true);
                }
            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// Toggles the maintenance-key unlock output according to its current state; both
        /// directions run the same emergency check first.
        /// </summary>
        public void PerformCmdMaintKeyLock(object obj)
        {
            bool actuatorSt = false;
            actuatorSt = _IO._iOUnit.ReadDoBit(Convert.ToInt32(PAIXIO.ePDOAddress.Operator_Console_MaintKey_Unlock));

            if (actuatorSt == true)
            {
                //MaintKey Lock
                bool emoDownStatus = _IO._iOUnit.ReadDiBit(Convert.ToInt32(PAIXIO.ePDIAddress.Vac_Exhaust_Emergency)) ||
                    _IO._iOUnit.ReadDiBit(Convert.ToInt32(PAIXIO.ePDIAddress.Vac_Gap_1_Emergency)) ||
                    _IO._iOUnit.ReadDiBit(Convert.ToInt32(PAIXIO.ePDIAddress.Vac_Gap_2_Emergency)) ||
                     _IO._iOUnit.ReadDiBit(Convert.ToInt32(PAIXIO.ePDIAddress.Operator_Console_Emergency));


                // The lock is refused during an emergency, but the monitor tick is already driving
                // this output off then.
                if (emoDownStatus == true)
                {
                    return;
                }

                _IO._iOUnit.WriteDoBit(Convert.ToInt32(PAIXIO.ePDOAddress.Operator_Console_MaintKey_Unlock), false);
            }
            else
            {
                //MaintKey Release

                bool emoDownStatus = _IO._iOUnit.ReadDiBit(Convert.ToInt32(PAIXIO.ePDIAddress.Vac_Exhaust_Emergency)) ||
                    _IO._iOUnit.ReadDiBit(Convert.ToInt32(PAIXIO.ePDIAddress.Vac_Gap_1_Emergency)) ||
                    _IO._iOUnit.ReadDiBit(Convert.ToInt32(PAIXIO.ePDIAddress.Vac_Gap_2_Emergency)) ||
                     _IO._iOUnit.ReadDiBit(Convert.ToInt32(PAIXIO.ePDIAddress.Operator_Console_Emergency));

                if (emoDownStatus == true)
                {
                    return;
                }

                _IO._iOUnit.WriteDoBit(Convert.ToInt32(PAIXIO.ePDOAddress.Operator_Console_MaintKey_Unlock), true);
            }
        }

        /// <summary>
        /// Checked in order: key-open blocks any action, then key-release must be on, then no
        /// emergency input may be on before the door-open output is flipped.
        /// </summary>
        public void PerformCmdDoorRelease(object obj)
        {
            bool actuatorSt = false;
            bool maintKeySt = false;
            bool doorOpenSt = false;

            actuatorSt = _IO._iOUnit.ReadDoBit(Convert.ToInt32(PAIXIO.ePDOAddress.Operator_Console_MaintKey_Unlock));
            doorOpenSt = _IO._iOUnit.ReadDiBit(Convert.ToInt32(PAIXIO.ePDIAddress.Operator_Console_Key_Open));
            maintKeySt = _IO._iOUnit.ReadDiBit(Convert.ToInt32(PAIXIO.ePDIAddress.Operator_Console_Key_Release));

            if (doorOpenSt == true)
            {
                //don't anything
            }
            else if (maintKeySt == true)
            {
                //Door Lock / Unlock
                bool emoDownStatus = _IO._iOUnit.ReadDiBit(Convert.ToInt32(PAIXIO.ePDIAddress.Vac_Exhaust_Emergency)) ||
                   _IO._iOUnit.ReadDiBit(Convert.ToInt32(PAIXIO.ePDIAddress.Vac_Gap_1_Emergency)) ||
                   _IO._iOUnit.ReadDiBit(Convert.ToInt32(PAIXIO.ePDIAddress.Vac_Gap_2_Emergency)) ||
                    _IO._iOUnit.ReadDiBit(Convert.ToInt32(PAIXIO.ePDIAddress.Operator_Console_Emergency));

                if (emoDownStatus == true)
                {
                    return;
                }

                // Reread from the door-open output, so the toggle works on the door state rather
                // than on the maintenance key.
                actuatorSt = _IO._iOUnit.ReadDoBit(Convert.ToInt32(PAIXIO.ePDOAddress.Operator_Console_Door_Open));
                if (actuatorSt == true)
                {
                    _IO._iOUnit.WriteDoBit(Convert.ToInt32(PAIXIO.ePDOAddress.Operator_Console_Door_Open), false);
                }
                else
                {
                    _IO._iOUnit.WriteDoBit(Convert.ToInt32(PAIXIO.ePDOAddress.Operator_Console_Door_Open), true);
                }

            }
            else
            {
                //don't anything
            }

        }
    }
}
