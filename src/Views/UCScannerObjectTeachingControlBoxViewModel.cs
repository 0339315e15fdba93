/*
 * Runs the scanner teaching control box: it starts and stops three sequences, toggles the laser
 * guide beam and two digital outputs, and imports DXF drawings. Devices, settings and sequences
 * are looked up by string key in the constructor. A 100 ms dispatcher timer runs only while the
 * view is visible, and it keeps IsGuidBeam and IsLaserReady in step with the hardware. Each Run
 * command checks its preconditions before it starts a sequence with a completion callback. The
 * callback clears the matching IsSequenceRunning flag, and a laser still reporting ready is
 * switched off whenever a run ends without success.
 */
using Aurora;
using Aurora.Api;
using Aurora.View;
using AuroraIO;
using AuroraLaser;
using AuroraLaserScanner;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Eventing.Reader;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using VisionCommon;
using WeldingCommon.Models;
using WeldingCommon.Sequences;
using WeldingCommon.Settings;
using WeldingCommon.Utils;
using static AuroraLaserScanner.Scanner;

namespace WeldingCommon.Views
{
    public class UCScannerObjectTeachingControlBoxViewModel : NotifyPropertyChangedBase
    {
        private readonly IAuroraEnvironment _Aurora;
        private SystemParameter? _SystemParameter;

        private readonly Scanner _Scanner;
        private readonly Laser _Laser;
        private readonly LaserConfig _LaserConfig;
        private IODevice? _IODevice;
        private ISequence _SeqScoutNormal;
        private ISequence _SeqScoutFlyingVision;
        private ISequence _SeqTeachingRun;

        #region Property
        public ICommand CMD_VisibleChanged { get; }
        public ICommand CMD_RunScoutNormal { get; }
        public ICommand CMD_StopScoutNormal { get; }
        public ICommand CMD_RunScoutFlyingVision { get; }
        public ICommand CMD_StopScoutFlyingVision { get; }
        public ICommand CMD_RunTeachingRun { get; }
        public ICommand CMD_StopTeachingRun { get; }
        public ICommand CMD_LaserGuideBeam { get; }
        public ICommand CMD_LaserReadyCheck { get; }
        public ICommand CMD_ImportObjectFromDXF { get; }

        private bool _IsSequenceRunning_ScoutNormal;
        public bool IsSequenceRunning_ScoutNormal
        {
            get => _IsSequenceRunning_ScoutNormal;
            set => SetProperty(ref _IsSequenceRunning_ScoutNormal, value);
        }

        private bool _IsSequenceRunning_ScoutFlyingVision;
        public bool IsSequenceRunning_ScoutFlyingVision
        {
            get => _IsSequenceRunning_ScoutFlyingVision;
            set => SetProperty(ref _IsSequenceRunning_ScoutFlyingVision, value);
        }

        private bool _IsSequenceRunning_TeachingRun;
        public bool IsSequenceRunning_TeachingRun
        {
            get => _IsSequenceRunning_TeachingRun;
            set => SetProperty(ref _IsSequenceRunning_TeachingRun, value);
        }

        private bool _IsSelectedScoutNormal = false;
        public bool IsSelectedScoutNormal
        {
            get => _IsSelectedScoutNormal;
            set => SetProperty(ref _IsSelectedScoutNormal, value);
        }

        private bool _IsGuidBeam = false;
        public bool IsGuidBeam
        {
            get => _IsGuidBeam;
            set => SetProperty(ref _IsGuidBeam, value);
        }

        private bool _IsLaserReady = false;
        public bool IsLaserReady
        {
            get => _IsLaserReady;
            set => SetProperty(ref _IsLaserReady, value);
        }

        private bool _IsObjectSelectAll = false;
        public bool IsObjectSelectAll
        {
            get => _IsObjectSelectAll;
            set => SetProperty(ref _IsObjectSelectAll, value);
        }
        #endregion

        private readonly DispatcherTimer _MonitorTimer;
        private SequenceDialog? _SequenceDialog;
        private WinSequenceDiagram? _WinSequenceDiagramScoutNormal;
        private WinSequenceDiagram? _WinSequenceDiagramScoutFlyingVision;
        private WinSequenceDiagram? _WinSequenceDiagramTeachingRun;
        private WinSequenceDiagram? _WinSequenceDiagramComponentTeachingRun;
        private readonly Logger Log = new Logger("UCScannerObjectTeachingControlBoxViewModel");

        /// <summary>
        /// Each lookup uses 'as', so a missing entry or one of the wrong type leaves the field
        /// null, and the first use of that field then throws. _SystemParameter has to be assigned
        /// before InitVariable, which dereferences it.
        /// </summary>
        public UCScannerObjectTeachingControlBoxViewModel(IAuroraEnvironment aurora)
        {
            _Aurora = aurora;
            _SystemParameter = _Aurora.SettingEntry["SystemParameterTELVINIX"] as SystemParameter;
            _SeqScoutNormal = _Aurora.SequenceEntry["SeqScoutNormal"];
            _SeqScoutFlyingVision = _Aurora.SequenceEntry["SeqScoutFlyingVision"];
            _Scanner = _Aurora.DeviceManager["Scanner"] as Scanner;
            _Laser = _Aurora.DeviceManager["Laser"] as Laser;
            _IODevice = _Aurora.DeviceManager["IO_Board"] as IODevice;
            _LaserConfig = _Aurora.DeviceManager.GetDeviceConfig("Laser") as LaserConfig;
            _SeqTeachingRun = _Aurora.SequenceEntry["SeqTeachingRun"];

            // This runs before the commands and the subscription exist, so the initial property
            // values are set before any command or setting event can change them.
            InitVariable();

            CMD_VisibleChanged = new DelegateCommand(VisibleChanged);
            CMD_RunScoutNormal = new DelegateCommand(PerformCmdRunScoutNormal);
            CMD_StopScoutNormal = new DelegateCommand(PerformCmdStopScoutNormal);
            CMD_RunScoutFlyingVision = new DelegateCommand(PerformCmdRunScoutFlyingVision);
            CMD_StopScoutFlyingVision = new DelegateCommand(PerformCmdStopScoutFlyingVision);
            CMD_RunTeachingRun = new DelegateCommand(PerformCmdRunTeachingRun);
            CMD_StopTeachingRun = new DelegateCommand(PerformCmdStopTeachingRun);
            CMD_LaserGuideBeam = new DelegateCommand(PerformCmdLaserGuideBeam);
            CMD_LaserReadyCheck = new DelegateCommand(PerformCmdLaserReadyCheck);
            CMD_ImportObjectFromDXF = new DelegateCommand(PerformCmdImportObjectFromDXF);

            // ObserveOnDispatcher moves each settings-changed notification onto the UI thread, so
            // OnSettingReloaded can raise property changes for bindings directly.
            _Aurora.EventObservable.AsObservable("AURORA_SYS_SETTING_CHANGED")
                .ObserveOnDispatcher().Subscribe(OnSettingReloaded);


            // The timer is created stopped. Only VisibleChanged starts it, so no hardware polling
            // happens until the view reports itself visible.
            _MonitorTimer = new DispatcherTimer();
            _MonitorTimer.Tick += OnMonitoring;
            _MonitorTimer.Interval = TimeSpan.FromMilliseconds(100);
        }

        private void InitVariable()
        {
            // The null-forgiving access throws if the "SystemParameterTELVINIX" entry is missing or
            // not a SystemParameter.
            if (_SystemParameter!.ScoutType == eScoutType.Normal)
            {
                IsSelectedScoutNormal = true;
            }
            else
            {
                IsSelectedScoutNormal = false;
            }

            IsSequenceRunning_ScoutNormal = false;
            IsSequenceRunning_ScoutFlyingVision = false;
            IsSequenceRunning_TeachingRun = false;
            IsGuidBeam = false;
            IsLaserReady = false;
            // Teaching runs start with every object selected unless the user clears this flag.
            IsObjectSelectAll = true;
        }

        /// <summary>
        /// The command parameter must be a boxed bool. A null or non-bool argument makes the
        /// unboxing cast throw.
        /// </summary>
        private void VisibleChanged(object obj)
        {
            var visible = (bool)obj;
            if(visible)
                _MonitorTimer.Start();
            else
                _MonitorTimer.Stop();
        }
        /// <summary>
        /// The entry is read again instead of reusing the old reference, because a reload may have
        /// replaced the stored object. Only the scout-type selection is refreshed; running flags
        /// and laser state are left unchanged.
        /// </summary>
        private void OnSettingReloaded(object obj)
        {
            _SystemParameter = _Aurora.SettingEntry["SystemParameterTELVINIX"] as SystemParameter;
            if(_SystemParameter!.ScoutType == eScoutType.Normal)
            {
                IsSelectedScoutNormal = true;
            }
            else
            {
                IsSelectedScoutNormal = false;
            }
        }

        /// <summary>
        /// This runs on the dispatcher thread every 100 ms while the timer is running. The flags
        /// hold the last polled value, so after the view is hidden they keep whatever they read
        /// last.
        /// </summary>
        private void OnMonitoring(object? sender, EventArgs e)
        {
            if (_Laser.GetPilotLaserStatus())
            {
                IsGuidBeam = true;
            }
            else
            {
                IsGuidBeam = false;
            }

            // Laser ready needs both inputs on. '&&' short-circuits, so input 24 is read only when
            // input 9 is on.
            if(_IODevice.ReadDI(9) && _IODevice.ReadDI(24)) {
                IsLaserReady = true;
            }
            else
            {
                IsLaserReady = false;
            }
        }

        #region Sequence

        /// <summary>
        /// The checks run in this order: user confirmation, at least one FOV in the active vision
        /// recipe, then that the sequence is not already Running. Only the Running state blocks a
        /// new start; any other state lets it through.
        /// </summary>
        private void PerformCmdRunScoutNormal(object obj)
        {
            bool yes = MessageUtil.ShowYesNoMessageDialog("Scanner Scout", $"Start Scanner Scout Normal Sequence?");
            if (!yes) return;

            if (VisionRecipeManager.GetFovInfos().Count == 0)
            {
                MessageUtil.ShowWarningToast($"Please check the Vision Recipe of the currently active Recipe.");
                return;
            }

            if (_SeqScoutNormal.RunState == SequenceRunState.Running)
            {
                MessageUtil.ShowWarningToast(text: $"이미 시퀀스가 Start 상태입니다.", Log:Log);
                return;
            }

            // Only the first FOV of the recipe is passed to the sequence. The earlier Count check
            // ensures index 0 exists.
            ScoutSeqParams scoutSeqParams = new ScoutSeqParams(VisionRecipeManager.GetFovInfos()[0], eDisplayType.ScoutNormal);
            SeqScoutNormal_InitParam param = new SeqScoutNormal_InitParam
            {
                IsRealTimeScout = false,
                ScoutSeqParams = scoutSeqParams
            };

            // The diagram window is shown or reused before Start, so it receives the same param
            // object the sequence runs with.
            PopupSequenceDiagram(ref _WinSequenceDiagramScoutNormal, "SeqScoutNormal", param);

            IsSequenceRunning_ScoutNormal = true;
            _SeqScoutNormal.Start(param, OnCompleteScoutNormal, true);
        }

        /// <summary>
        /// Success needs a non-null result whose Param is a SeqScoutNormal_OutParam with Success
        /// true. A null result or another param type counts as failure.
        /// </summary>
        private void OnCompleteScoutNormal(SequenceActionResult? res)
        {
            if (res is { Param: SeqScoutNormal_OutParam { Success: true } })
            {
                IsSequenceRunning_ScoutNormal = false;
                MessageUtil.ShowSuccessToast($"Success SeqScoutNormal");
                // The diagram is closed only on success. After a failure it stays open, so the run
                // can still be inspected.
                CloseSequenceDiagram(_WinSequenceDiagramScoutNormal);
                return;
            }

            // On failure the laser is turned off only if it still reports ready. The running flag
            // is then cleared, whatever the laser state was.
            if (_Laser.GetLaserReady())
            {
                _Laser.LaserOff();
            }

            IsSequenceRunning_ScoutNormal = false;
            MessageUtil.ShowWarningToast($"Fail SeqScoutNormal");
        }

        /// <summary>
        /// When the state is None this returns before clearing the flag, so the flag keeps its
        /// current value. Otherwise the flag is cleared before Stop is requested.
        /// </summary>
        private void PerformCmdStopScoutNormal(object obj)
        {
            if (_SeqScoutNormal.RunState == SequenceRunState.None) return;

            IsSequenceRunning_ScoutNormal = false;
            _SeqScoutNormal.Stop();
        }

        /// <summary>
        /// The guards and order match the normal scout run, with this sequence's own RunState
        /// checked instead.
        /// </summary>
        private void PerformCmdRunScoutFlyingVision(object obj)
        {
            bool yes = MessageUtil.ShowYesNoMessageDialog("Flying Vision", $"Start Scanner Scout Flying Vision Sequence?");
            if (!yes) return;

            if (VisionRecipeManager.GetFovInfos().Count == 0)
            {
                MessageUtil.ShowWarningToast($"Please check the Vision Recipe of the currently active Recipe.");
                return;
            }

            if (_SeqScoutFlyingVision.RunState == SequenceRunState.Running)
            {
                MessageUtil.ShowWarningToast(text: $"이미 시퀀스가 Start 상태입니다.", Log: Log);
                return;
            }

            ScoutSeqParams scoutSeqParams = new ScoutSeqParams(VisionRecipeManager.GetFovInfos()[0], eDisplayType.ScoutNormal);
            // No automatic repeat count is set (0), and the welding scanner list is fixed to List3
            // for this run.
            SeqScoutFlyingVision_InitParam param = new SeqScoutFlyingVision_InitParam
            {
                IsRealTimeScout = false,
                ScoutSeqParams = scoutSeqParams,
                SequenceAutoRunCount = 0,
                WeldingScannerListNo = eListNo.List3
            };

            PopupSequenceDiagram(ref _WinSequenceDiagramScoutFlyingVision, "SeqScoutFlyingVision", param);

            IsSequenceRunning_ScoutFlyingVision = true;
            _SeqScoutFlyingVision.Start(param, OnCompleteScoutFlyingVision, true);
        }

        private void OnCompleteScoutFlyingVision(SequenceActionResult? res)
        {
            if (res is { Param: SeqScoutFlyingVision_OutParam { Success: true } })
            {
                IsSequenceRunning_ScoutFlyingVision = false;
                MessageUtil.ShowSuccessToast($"Success SeqScoutFlyingVision");
                CloseSequenceDiagram(_WinSequenceDiagramScoutFlyingVision);
                return;
            }

            if (_Laser.GetLaserReady())
            {
                _Laser.LaserOff();
            }

            IsSequenceRunning_ScoutFlyingVision = false;
            MessageUtil.ShowWarningToast($"Fail SeqScoutFlyingVision");
        }

        private void PerformCmdStopScoutFlyingVision(object obj)
        {
            if (_SeqScoutFlyingVision.RunState == SequenceRunState.None) return;

            IsSequenceRunning_ScoutFlyingVision = false;
            _SeqScoutFlyingVision.Stop();
        }

        /// <summary>
        /// Laser readiness comes from the last timer poll. If the view was never visible,
        /// IsLaserReady is still false from InitVariable and this always stops here.
        /// </summary>
        private void PerformCmdRunTeachingRun(object obj)
        {
            bool yes = MessageUtil.ShowYesNoMessageDialog("Teaching Run", $"Start TeachingRun Sequence?");
            if (!yes) return;

            if (!IsLaserReady)
            {
                MessageUtil.ShowWarningToast($"Please check Laser Ready.");
                return;
            }

            if (_SeqTeachingRun.RunState == SequenceRunState.Running)
            {
                MessageUtil.ShowWarningToast(text: $"이미 시퀀스가 Start 상태입니다.", Log: Log);
                return;
            }

            // Only the model part of the tuple is used. A null model stops the run before any
            // parameters are built.
            var (recipe, SpecificModel) = EquipmentSpecificModelUtil.GetCurrentRecipeEquipmentSpecificModel();

            if (SpecificModel == null)
            {
                MessageUtil.ShowWarningToast(text: $"선택된 model 이 없습니다.");
                return;
            }
            // The blow intervals stay 0 unless the model enables blowing. For example, UseBlow
            // false with IntervalTimeBlowOn 200 still sends 0.
            int blowOnIntervalTime = 0;
            int blowOffIntervalTime = 0;
            if (SpecificModel.UseBlow)
            {
                blowOnIntervalTime = SpecificModel.IntervalTimeBlowOn;
                blowOffIntervalTime = SpecificModel.IntervalTimeBlowOff;
            }

            // Unlike the scout runs, no sequence diagram window is opened for the teaching run.
            SeqTeachingRun_InitParam param = new SeqTeachingRun_InitParam
            {
                IsObjectSelectAll = IsObjectSelectAll,
                UseStream = SpecificModel.UseStream,
                UseBlow = SpecificModel.UseBlow,
                IntervalTimeBlowOn = blowOnIntervalTime,
                IntervalTimeBlowOff = blowOffIntervalTime,
                NeedSetLaserTiming = false
            };

            IsSequenceRunning_TeachingRun = true;
            _SeqTeachingRun.Start(param, OnCompleteTeachingRun, true);
        }

        /// <summary>
        /// The result is not inspected. Every completion, successful or not, turns the laser off if
        /// it reports ready and clears the running flag.
        /// </summary>
        private void OnCompleteTeachingRun(SequenceActionResult? res)
        {
            if (_Laser.GetLaserReady())
            {
                _Laser.LaserOff();
            }

            IsSequenceRunning_TeachingRun = false;
        }

        /// <summary>
        /// Here the flag is cleared before the None check, so pressing Stop always resets the
        /// button state even when nothing is running.
        /// </summary>
        private void PerformCmdStopTeachingRun(object obj)
        {
            IsSequenceRunning_TeachingRun = false;
            if (_SeqTeachingRun.RunState == SequenceRunState.None) return;
            _SeqTeachingRun.Stop();

        }

        /// <summary> Sequence diagram 창 popup </summary>
        /// <param name="winSequenceDiagram"> diagram window, created when null </param>
        /// <param name="seqId"> sequence id </param>
        /// <param name="param"> send parameter </param>
        private void PopupSequenceDiagram(ref WinSequenceDiagram? winSequenceDiagram, string seqId, object param)
        {
            // The ref parameter lets a newly created window be stored in the caller's field. Later
            // runs reuse that same window instead of creating another one.
            if (winSequenceDiagram == null)
            {
                winSequenceDiagram = new WinSequenceDiagram(seqId);
                // Closing is intercepted so that closing the window only hides it. The stored
                // reference therefore stays usable for the next run.
                winSequenceDiagram.Closing += ClosingEvent;
                winSequenceDiagram.SetParam(new SeqDrawerParam()
                {
                    SequenceId = seqId,
                    DiagramType = eDiagramType.Execute,
                    LineType = eLineType.Lines,
                    IsShowSubSequence = false,
                    VisibleKeys = new List<string>() { }
                });

                // Owning the window to the main window keeps it above the main window and ties it
                // to the main window's lifetime.
                winSequenceDiagram.Owner = Application.Current.MainWindow;
                winSequenceDiagram.Width = 600;
                winSequenceDiagram.SequenceParam = param;
                winSequenceDiagram.Show();
            }
            else
            {
                winSequenceDiagram.SequenceParam = param;
                // A window the user minimized is restored before it is shown again, and it gets
                // the new run's parameters.
                winSequenceDiagram.WindowState = WindowState.Normal;
                winSequenceDiagram.Show();
            }
        }

        /// <summary>
        /// The completion callback may not run on the UI thread, so the close is marshalled through
        /// the dispatcher with a synchronous Invoke.
        /// </summary>
        private void CloseSequenceDiagram(WinSequenceDiagram winSequenceDiagram)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (winSequenceDiagram != null)
                {
                    // Close raises Closing, which ClosingEvent cancels, so the window is hidden
                    // rather than destroyed.
                    winSequenceDiagram.Close();
                }
            });
        }

        /// <summary>
        /// Cancelling the close and hiding the sender keeps the window object alive for reuse by
        /// PopupSequenceDiagram.
        /// </summary>
        private void ClosingEvent(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            (sender as Window).Hide();
        }
        #endregion

        #region Laser Control
        /// <summary>
        /// The toggle is based on the pilot laser's set-bit status, not on the polled pilot status
        /// shown through IsGuidBeam. It flips the commanded state even when the actual beam
        /// differs.
        /// </summary>
        private void PerformCmdLaserGuideBeam(object obj)
        {
            if (!_Laser.GetPilotLaserSetBitStatus())
            {
                _Laser.PilotLaserOn();
            }
            else
            {
                _Laser.PilotLaserOff();

            }
        }
        /// <summary>
        /// This tracks which state was last written to the outputs; the outputs themselves are
        /// never read back. It starts true, so the first press switches them on.
        /// </summary>
        public bool toggleIO = true;
        private void PerformCmdLaserReadyCheck(object obj)
        {
            // Both outputs are always written together to the same value. For example, the first
            // press writes true to 9 and 13 and sets toggleIO to false, and the second press
            // writes false to both.
            if (toggleIO)
            {
                _IODevice._iOUnit.WriteDoBit(9, true);
                _IODevice._iOUnit.WriteDoBit(13, true);
                toggleIO = false;
            }
            else
            {
                _IODevice._iOUnit.WriteDoBit(9, false);
                _IODevice._iOUnit.WriteDoBit(13, false);
                toggleIO = true;
            }
           
        }
        #endregion

        #region Object Teaching
        /// <summary>
        /// A Windows Forms dialog is used here, and it is limited to .dxf files.
        /// </summary>
        private void PerformCmdImportObjectFromDXF(object obj)
        {
            System.Windows.Forms.FileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog()
            {
                InitialDirectory = @"D:\share\designer\모바일글라스도면 외 (3) 파일_20241028",
                DefaultExt = "dxf",
                Filter = "DXF 도면 파일 (*.dxf)|*.dxf",
                Title = "DXF 도면 열기"
            };

            // Cancelling the dialog does nothing. Only a confirmed file path is handed to the main
            // page's DXF parser.
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                CommonHelper.GetMainPage().DxfParser(openFileDialog.FileName);
            }


        }
        #endregion

    }
}
