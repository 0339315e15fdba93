/*
 * Base view model for an auto-run screen: it keeps the environment and builds a UCWorkPosViewModel
 * for the given sequence id. Its start and stop handlers do nothing unless a derived class
 * overrides them.
 */
using Aurora;
using Aurora.Api;

namespace WeldingCommon.Views
{
    public class UCCommonAutoRunViewModel : Aurora.View.NotifyPropertyChangedBase
    {
        protected readonly IAuroraEnvironment _Aurora;
        private readonly Logger Log = new Logger("UCCommonAutoRunViewModel");

        public UCCommonAutoRunViewModel(IAuroraEnvironment aurora, string sequenceId) : base()
        {
            _Aurora = aurora;

            // Passing the same sequence id lets the work-position display follow that sequence's
            // run state.
            this.WorkPosViewModel = new UCWorkPosViewModel(aurora, sequenceId);
        }
        public virtual async void OnAutoRunStartRequest(object obj = null)
        {

        }

        public virtual void OnAutoRunStopRequest()
        {

        }

        #region NotifyProperty
        private CoreUnit.Scanner.UserControl.ScannerCanvas.ScannerCanvasUserCtrl _ScannerCanvasUserCtrl;
        public UCWorkPosViewModel WorkPosViewModel { get; }
        #endregion
    }
}
