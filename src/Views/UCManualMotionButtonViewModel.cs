/*
 * Holds the environment and exposes one command. Each execution opens a new, non-modal single-axis
 * control window for that environment, so repeated clicks open several windows side by side.
 */
using Aurora;
using Aurora.Api.Manager;
using Aurora.View;
using System.Windows.Input;

namespace WeldingCommon.Views
{
    internal class UCManualMotionButtonViewModel : NotifyPropertyChangedBase
    {                                                

        public readonly IAuroraEnvironment auroraEnvironment;

        public ICommand CMD_ShowSingleAxisControl { get; }
        public UCManualMotionButtonViewModel(IAuroraEnvironment aurora)
        {
            auroraEnvironment = aurora;
            this.CMD_ShowSingleAxisControl = new DelegateCommand(ShowSingleAxisControl); 
        }

        private void ShowSingleAxisControl(object obj)
        {
            // Any exception from creating or showing the window is swallowed, so a failure leaves
            // no window and no message.
            try
            {
                WDSingleAxisControl window = new WDSingleAxisControl(this.auroraEnvironment);
                window.Show();
            }
            catch
            {

            }
        }

    }
}
