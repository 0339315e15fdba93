/*
 * Tracks which working-position stage is current and exposes one BlinkModel per stage for binding.
 * The view model builds the stage dictionary once and marks the stage returned by
 * Status.GetWorkingPosition. It re-marks the current stage on each WORKING_POS_UPDATED event, and
 * a sequence leaving the Running state clears every stage. Stage labels are loaded from string
 * tokens when the system language changes. LastPositionConverter shows an element only for stages
 * before DONE.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Globalization;
using System.Windows.Threading;
using static Aurora.View.NotifyPropertyChangedBase;
using Aurora;
using Aurora.Api;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive;
using System.Runtime.CompilerServices;
using Aurora.View;

namespace WeldingCommon.Views
{
    /// <summary>
    /// Interaction logic for UCWorkPos.xaml
    /// </summary>
    public partial class UCWorkPos : UserControl
    {
        public UCWorkPos()
        {
            InitializeComponent();
        }
    }

    public class LastPositionConverter : IValueConverter
    {
        /// <summary>
        /// Returns Visible only for an eWorkingPosition below DONE. DONE, any later value and any
        /// non-enum value give Collapsed.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if( value is eWorkingPosition) 
            {
                eWorkingPosition pos = (eWorkingPosition)value;
                if (pos < eWorkingPosition.DONE)
                {
                    return Visibility.Visible;
                }
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    public class UCWorkPosViewModel : NotifyPropertyChangedBase
    {
        private IAuroraEnvironment _Aurora;
        private readonly DispatcherTimer _MonitorTimer;

    #region Command
    public ICommand CMD_VisibleChanged { get; }
    #endregion
    #region NotifyProperty
    public Dictionary<eWorkingPosition, BlinkModel> WorkingPositions { get; set; } = new Dictionary<eWorkingPosition, BlinkModel>();
    /// <summary>
    /// The last position applied to the models. NONE means nothing has been applied since
    /// construction or since the sequence stopped running.
    /// </summary>
    private eWorkingPosition PrevPosition = eWorkingPosition.NONE;
    #endregion
    #region Constructor
    public UCWorkPosViewModel(IAuroraEnvironment aurora, string sequenceId)
        {
            _Aurora = aurora;
            // The run-state handler is attached only when the lookup yields a sequence.
            ISequence sequence = _Aurora.SequenceEntry[sequenceId];
            if (sequence != null)
                sequence.RunStateChanged += new EventHandler<(string Id, SequenceRunState RunState)>(OnMainSequenceChanged);
            
            // Adds one key for every underlying value from CHECKING_CONDITION to DONE. The bound
            // DONE+1 is what includes DONE itself.
            for (eWorkingPosition position = eWorkingPosition.CHECKING_CONDITION; position< eWorkingPosition.DONE+1; position++) {
                WorkingPositions.Add(position, new BlinkModel());
            }
            // PrevPosition is still NONE here, so the first WORKING_POS_UPDATED event applies its
            // position even if it equals this one.
            InitWorkingPosition(Status.GetWorkingPosition());
            this.CMD_VisibleChanged = new DelegateCommand(new Action<object>(this.VisibleChanged));
            this._MonitorTimer = new DispatcherTimer();
            this._MonitorTimer.Tick += new EventHandler(this.OnMonitoring);
            // The timer ticks every 300 ms on the dispatcher, and VisibleChanged starts and stops
            // it.
            this._MonitorTimer.Interval = TimeSpan.FromMilliseconds(300.0);
            this._MonitorTimer.Start();
            _Aurora.EventObservable.AsObservable("WORKING_POS_UPDATED").Subscribe((x => this.UpdateWorkingPosition()));
            // The parameter is cut to its first segment before '-' in lower case, so "en-US"
            // becomes "en". UpdateLanguage ignores that value and reloads every label. Position
            // texts stay null until this event first arrives.
            _Aurora.EventObservable.AsObservable("AURORA_SYS_LANGUAGE_CHANGED").Select<EventMessage, string>((msg => msg.Param.ToString().Split('-').First<string>().ToLower())).ObserveOnDispatcher<string>().Subscribe((lan => this.UpdateLanguage()));
        }

        /// <summary>
        /// Only the entry whose key equals workingPos gets both flags set, and every other entry is
        /// cleared. If no key matches, all stages end up inactive.
        /// </summary>
        private void InitWorkingPosition(eWorkingPosition workingPos)
        {
            foreach (KeyValuePair<eWorkingPosition, BlinkModel> workingPosition in this.WorkingPositions)
            {
                if (workingPosition.Key == workingPos)
                {
                    workingPosition.Value.IsActivated = true;
                    workingPosition.Value.IsRunning = true;

                }
                else
                {
                    workingPosition.Value.IsActivated = false;
                    workingPosition.Value.IsRunning = false;
                }
            }
        }
    #endregion
    #region private method
    /// <summary>
    /// Runs asynchronously on the UI thread. Any run state other than Running clears all stages and
    /// resets PrevPosition to NONE, so the next position update is applied even if it repeats the
    /// previous one.
    /// </summary>
    private void OnMainSequenceChanged(object sender, (string Id, SequenceRunState RunState) e)
        {
            Application.Current.Dispatcher.InvokeAsync((Action)(() => {
                if (e.RunState == SequenceRunState.Running)
                    return;
                foreach (KeyValuePair<eWorkingPosition, BlinkModel> workingPosition in this.WorkingPositions)
                {
                    workingPosition.Value.IsActivated = false;
                    workingPosition.Value.IsRunning = false;
                }
                this.PrevPosition = eWorkingPosition.NONE;
            }));
        }
        /// <summary>
        /// obj must be a boxed bool. The IsEnabled checks make repeated calls with the same value
        /// do nothing.
        /// </summary>
        private void VisibleChanged(object obj)
        {
            if ((bool)obj)
            {
                if (_MonitorTimer.IsEnabled) return;
                _MonitorTimer.Start();
            }
            else
            {
                if (!_MonitorTimer.IsEnabled) return;
                _MonitorTimer.Stop();
            }
        }

        private void OnMonitoring(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Status is read on the calling thread and compared on the UI thread. For example, if two
        /// updates both report LOADING_CELL, only the first changes the models.
        /// </summary>
        private void UpdateWorkingPosition()
        {
            eWorkingPosition workingPosition = Status.GetWorkingPosition();
            Application.Current.Dispatcher.InvokeAsync((Action)( () => {
                if (workingPosition == this.PrevPosition)
                    return;
                this.InitWorkingPosition(workingPosition);
                this.PrevPosition = workingPosition;
            }));
        }
        /// <summary>
        /// Each of the eight stage entries gets its text from FindStrToken, with the same fallback
        /// text when a token is not found.
        /// </summary>
        private void UpdateLanguage()
        {
            this.WorkingPositions[eWorkingPosition.CHECKING_CONDITION].Position = Application.Current.FindStrToken("CheckingCondition", true, "뭔가 잘못했어!");
            this.WorkingPositions[eWorkingPosition.LOADING_CELL].Position = Application.Current.FindStrToken("LoadingCell", true, "뭔가 잘못했어!");
            this.WorkingPositions[eWorkingPosition.UPLOADING_WELD_LIST].Position = Application.Current.FindStrToken("UploadingWeldList", true, "뭔가 잘못했어!");
            this.WorkingPositions[eWorkingPosition.WAITING_WELD_START].Position = Application.Current.FindStrToken("WaitingWeldStart", true, "뭔가 잘못했어!");
            this.WorkingPositions[eWorkingPosition.EXECUTING_WELD].Position = Application.Current.FindStrToken("ExecutingWeld", true, "뭔가 잘못했어!");
            this.WorkingPositions[eWorkingPosition.REPORTING_RESULT].Position = Application.Current.FindStrToken("ReportingResult", true, "뭔가 잘못했어!");
            this.WorkingPositions[eWorkingPosition.CHECKING_CYCLE].Position= Application.Current.FindStrToken("CheckingCycle", true, "뭔가 잘못했어!");
            this.WorkingPositions[eWorkingPosition.DONE].Position = Application.Current.FindStrToken("Done", true, "뭔가 잘못했어!");
        }

#endregion

    }

}
