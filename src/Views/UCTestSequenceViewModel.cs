/*
 * Runs each of eight machine sequences on its own for testing, driven by commands from a view. The
 * constructor takes the Aurora environment, looks up each sequence once by its registered name,
 * keeps the main page's teaching scanner canvas, and wraps one Perform handler per sequence in a
 * DelegateCommand. Each handler reads its command parameter as "Run" or "Stop". On Run it builds
 * fixed init values, raises that sequence's running flag and starts the sequence with its own
 * OnComplete callback. On Stop it clears the flag and stops the sequence, and the callback clears
 * the flag again and shows a success or failure toast.
 */
using Aurora;
using Aurora.Api;
using Aurora.View;

using System.Windows.Input;

using VisionCommon;

using WeldingCommon.RMS;
using WeldingCommon.Sequences;
using WeldingCommon.Utils;

namespace WeldingCommon.Views
{
    /// <summary>
    /// 각 시퀀스를 단독으로 테스트 실행한다.
    /// </summary>
    public class UCTestSequenceViewModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Aurora 환경
        /// </summary>
        readonly IAuroraEnvironment _Aurora;

        #region 시퀀스

        /// <summary>
        /// 스캐닝 티칭완료 측정 시퀀스
        /// </summary>
        readonly ISequence _SeqMarkGrid;

        /// <summary>
        /// SeqMarkGrid 프로세스 여부
        /// </summary>
        bool _IsSequenceRunning_SeqMarkGrid = false;

        /// <summary>
        /// 1번좌표와 2번좌표를 이용하여 스케일을 정밀보정할때 사용하는 시퀀스
        /// </summary>
        readonly ISequence _SeqScannerCalibration;

        /// <summary>
        /// Running flag for the scanner calibration sequence, backing
        /// IsSequenceRunning_SeqScannerCalibration; it is set true on Run and set false on Stop or
        /// in the completion callback, like the other running flags.
        /// </summary>
        bool _IsSequenceRunning_SeqScannerCalibration = false;

        /// <summary>
        /// 시퀀스 수신 Cell 명단 데이터
        /// </summary>
        readonly ISequence _SeqReceiveCellInfo;

        /// <summary>
        /// SeqReceiveCellInfo 프로세스 여부
        /// </summary>
        bool _IsSequenceRunning_SeqReceiveCellInfo = false;

        /// <summary>
        /// 시퀀스 Cell Marking결과 Report
        /// </summary>
        readonly ISequence _SeqReportCellResult;

        /// <summary>
        ///SeqReportCellResult 프로세스 여부
        /// </summary>
        bool _IsSequenceRunning_SeqReportCellResult = false;

        /// <summary>
        /// 시퀀스 FlyingVision 변위량 출력
        /// </summary>
        readonly ISequence _SeqScoutFlyingVision;

        /// <summary>
        ///SeqScoutFlyingVision 프로세스 여부
        /// </summary>
        bool _IsSequenceRunning_SeqScoutFlyingVision = false;

        /// <summary>
        /// 시퀀스 Normal 변위량 출력
        /// </summary>
        readonly ISequence _SeqScoutNormal;

        /// <summary>
        ///SeqScoutNormal 프로세스 여부
        /// </summary>
        bool _IsSequenceRunning_SeqScoutNormal = false;

        /// <summary>
        /// 시퀀스 Scanner에 마킹리스트 업로드 
        /// </summary>
        readonly ISequence _SeqUploadWeldingList;

        /// <summary>
        ///SeqUploadWeldingList 프로세스 여부
        /// </summary>
        bool _IsSequenceRunning_SeqUploadWeldingList = false;

        /// <summary>
        /// 시퀀스 티칭실행
        /// </summary>
        readonly ISequence _SeqTeachingRun;

        /// <summary>
        ///SeqTeachingRun 프로세스 여부
        /// </summary>
        bool _IsSequenceRunning_SeqTeachingRun = false;

        #endregion 시퀀스

        /// <summary>
        /// 메인 페이지의 티칭용 스캐너 캔버스입니다.
        /// </summary>
        private CoreUnit.Scanner.UserControl.ScannerCanvas.ScannerCanvasUserCtrl _ScannerCanvasUserCtrl;

        #region 명령
        /// <summary>
        /// 현재 탭과 다른 탭이 선택되었을 때 처리
        /// </summary>
        public ICommand CMD_VisibleChanged { get; }

        /// <summary>
        /// SeqMarkGrid 테스트 명령
        /// </summary>
        public ICommand CMD_RunSeqMarkGrid { get; }

        /// <summary>
        /// SeqScannerCalibration 테스트 명령
        /// </summary>
        public ICommand CMD_RunSeqScannerCalibration { get; }

        /// <summary>
        /// SeqReceiveCellInfo 테스트 명령
        /// </summary>
        public ICommand CMD_RunSeqReceiveCellInfo { get; }

        /// <summary>
        /// SeqReportCellResult 테스트 명령
        /// </summary>
        public ICommand CMD_RunSeqReportCellResult { get; }

        /// <summary>
        /// SeqScoutFlyingVision 테스트 명령
        /// </summary>
        public ICommand CMD_RunSeqScoutFlyingVision { get; }

        /// <summary>
        /// SeqScoutNormal 테스트 명령
        /// </summary>
        public ICommand CMD_RunSeqScoutNormal { get; }

        /// <summary>
        /// SeqUploadWeldingList 테스트 명령
        /// </summary>
        public ICommand CMD_RunSeqUploadWeldingList { get; }

        /// <summary>
        /// SeqTeachingRun 테스트 명령
        /// </summary>
        public ICommand CMD_RunSeqTeachingRun { get; }

        #endregion

        #region 속성

        /// <summary>
        /// SeqMarkGrid 프로세스 진행 여부
        /// </summary>
        public bool IsSequenceRunning_SeqMarkGrid { get => _IsSequenceRunning_SeqMarkGrid; set => SetProperty(ref _IsSequenceRunning_SeqMarkGrid, value); }

        /// <summary>
        /// SeqScannerCalibration 프로세스 진행 여부
        /// </summary>
        public bool IsSequenceRunning_SeqScannerCalibration { get => _IsSequenceRunning_SeqScannerCalibration; set => SetProperty(ref _IsSequenceRunning_SeqScannerCalibration, value); }

        /// <summary>
        /// SeqReceiveCellInfo 프로세스 진행 여부
        /// </summary>
        public bool IsSequenceRunning_SeqReceiveCellInfo { get => _IsSequenceRunning_SeqReceiveCellInfo; set => SetProperty(ref _IsSequenceRunning_SeqReceiveCellInfo, value); }

        /// <summary>
        /// SeqReportCellResult 프로세스 진행 여부
        /// </summary>
        public bool IsSequenceRunning_SeqReportCellResult { get => _IsSequenceRunning_SeqReportCellResult; set => SetProperty(ref _IsSequenceRunning_SeqReportCellResult, value); }

        /// <summary>
        /// SeqScoutFlyingVision 프로세스 진행 여부
        /// </summary>
        public bool IsSequenceRunning_SeqScoutFlyingVision { get => _IsSequenceRunning_SeqScoutFlyingVision; set => SetProperty(ref _IsSequenceRunning_SeqScoutFlyingVision, value); }

        /// <summary>
        /// SeqScoutNormal 프로세스 진행 여부
        /// </summary>
        public bool IsSequenceRunning_SeqScoutNormal { get => _IsSequenceRunning_SeqScoutNormal; set => SetProperty(ref _IsSequenceRunning_SeqScoutNormal, value); }

        /// <summary>
        /// SeqUploadWeldingList 프로세스 진행 여부
        /// </summary>
        public bool IsSequenceRunning_SeqUploadWeldingList { get => _IsSequenceRunning_SeqUploadWeldingList; set => SetProperty(ref _IsSequenceRunning_SeqUploadWeldingList, value); }

        /// <summary>
        /// SeqTeachingRun 프로세스 진행 여부
        /// </summary>
        public bool IsSequenceRunning_SeqTeachingRun { get => _IsSequenceRunning_SeqTeachingRun; set => SetProperty(ref _IsSequenceRunning_SeqTeachingRun, value); }

        #endregion

        /// <summary>
        /// Logger named after this class; it is handed to the warning toast each Run handler shows
        /// when its sequence already reports the Start state.
        /// </summary>
        private readonly Logger Log = new Logger(nameof(UCTestSequenceViewModel));

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="aurora"></param>
        public UCTestSequenceViewModel(IAuroraEnvironment aurora)
        {
            #region 기능 사용 유무 등 확인
            // The environment is kept because the sequence lookups below read SequenceEntry from
            // it.
            _Aurora = aurora;

            // The main page is read only here, in the constructor, so this view model must not be
            // built before the main page exists.
            global::GUI.MainPage mainPage = CommonHelper.GetMainPage();
            // The canvas reference is kept rather than its objects, so the upload test reads
            // whatever the canvas's first layer holds at the moment Run is pressed, not what it
            // held at construction.
            _ScannerCanvasUserCtrl = mainPage.ScannerCanvasCtrlTeaching;
            #endregion

            #region 시퀀스 선언

            // Each lookup is done once by exact string key, so these names must match the names
            // the sequences were registered under, and the stored ISequence references stay fixed
            // for the life of this view model.
            _SeqMarkGrid = _Aurora.SequenceEntry["SeqMarkGrid"];
            _SeqScannerCalibration = _Aurora.SequenceEntry["SeqScannerCalibration"];
            _SeqReceiveCellInfo = _Aurora.SequenceEntry["SeqReceiveCellInfo"];
            _SeqReportCellResult = _Aurora.SequenceEntry["SeqReportCellResult"];
            _SeqScoutFlyingVision = _Aurora.SequenceEntry["SeqScoutFlyingVision"];
            _SeqScoutNormal = _Aurora.SequenceEntry["SeqScoutNormal"];
            _SeqUploadWeldingList = _Aurora.SequenceEntry["SeqUploadWeldingList"];
            _SeqTeachingRun = _Aurora.SequenceEntry["SeqTeachingRun"];

            #endregion

            #region 명령 생성
            // Each command passes its parameter straight to its Perform handler, which expects the
            // view to bind it to the string "Run" or "Stop".
            CMD_RunSeqMarkGrid = new DelegateCommand(PerformCmdRunSeqMarkGrid);
            CMD_RunSeqScannerCalibration = new DelegateCommand(PerformCmdRunSeqScannerCalibration);
            CMD_RunSeqReceiveCellInfo = new DelegateCommand(PerformCmdRunSeqReceiveCellInfo);
            CMD_RunSeqReportCellResult = new DelegateCommand(PerformCmdRunSeqReportCellResult);
            CMD_RunSeqScoutFlyingVision = new DelegateCommand(PerformCmdRunSeqScoutFlyingVision);
            CMD_RunSeqScoutNormal = new DelegateCommand(PerformCmdRunSeqScoutNormal);
            CMD_RunSeqUploadWeldingList = new DelegateCommand(PerformCmdRunSeqUploadWeldingList);
            CMD_RunSeqTeachingRun = new DelegateCommand(PerformCmdRunSeqTeachingRun);

            #endregion

        }

        #region 커맨드 수행함수

        #region SeqMarkGrid
        /// <summary>
        /// SeqMarkGrid 명령 처리
        /// </summary>
        /// <param name="commandParameter"></param>
        private void PerformCmdRunSeqMarkGrid(object commandParameter)
        {
            // The parameter is cast, not converted: a non-string parameter throws
            // InvalidCastException, while null or any string other than "Run" or "Stop" matches no
            // case and the handler does nothing.
            string runOrStop = (string)commandParameter;
            switch (runOrStop)
            {
                case "Run":

                    // Only the Start state blocks a new run, so a second Run press while the
                    // sequence is active shows a warning instead of starting it twice.
                    if (_SeqMarkGrid.RunState == SequenceRunState.Start)
                    {
                        MessageUtil.ShowWarningToast(string.Format(("이미 시퀀스가 Start 상태입니다."), "SeqMarkGrid"), Log);
                        return;
                    }

                    // Grid size, unit length and marking power, speed and length are fixed test
                    // values; nothing in this view model lets them be changed before a run.
                    SeqMarkGrid_InitParam initParam = new SeqMarkGrid_InitParam
                    {
                        ColumnCount = 13,
                        RowCount = 13,
                        UnitLength = 10,
                        MarkPower = 10,
                        MarkSpeed = 100,
                        MarkLength = 10,
                    };

                    // The flag is raised before Start rather than after, so that if the completion
                    // callback ran before this line, its clearing of the flag could not be
                    // overwritten with true.
                    IsSequenceRunning_SeqMarkGrid = true;
                    // OnComplete_SeqMarkGrid is passed as the callback; it is where the flag is
                    // lowered and the result is reported when the sequence finishes.
                    _SeqMarkGrid.Start(initParam, this.OnComplete_SeqMarkGrid, true);
                    break;

                case "Stop":
                    // A sequence already in Ready is left alone, so pressing Stop when nothing
                    // runs neither touches the flag nor calls Stop.
                    if (_SeqMarkGrid.RunState == SequenceRunState.Ready) return;

                    // The flag is lowered here as well as in the completion callback, so the view
                    // shows the sequence as stopped as soon as Stop is requested.
                    IsSequenceRunning_SeqMarkGrid = false;
                    _SeqMarkGrid.Stop();
                    break;
            }
        }
       
        /// <summary>
        /// SeqMarkGrid 완료 후
        /// </summary>
        /// <param name="res"></param>
        private void OnComplete_SeqMarkGrid(SequenceActionResult res)
        {
            // A run counts as a success only when the result is not null, its Param is a
            // SeqMarkGrid_OutParam and Success is true; every other case falls through to the
            // failure toast below.
            if (res != null)
            {
                if (res.Param is SeqMarkGrid_OutParam spo)
                {
                    if (spo.Success)
                    {
                        IsSequenceRunning_SeqMarkGrid = false;
                        // The success path returns early so that only one toast is shown per
                        // completion.
                        MessageUtil.ShowSuccessToast(string.Format("Success SeqMarkGrid"));
                        return;
                    }
                }
            }

            // Fail 인경우.
            IsSequenceRunning_SeqMarkGrid = false;
            // Reached for a null result, a Param of another type, or Success false; the flag is
            // cleared on this path too, so a failed run does not leave the view showing it as
            // running.
            MessageUtil.ShowWarningToast(string.Format("Fail SeqMarkGrid"));
        }

        #endregion

        #region SeqScannerCalibration
        /// <summary>
        /// SeqScannerCalibration 명령 처리
        /// </summary>
        /// <param name="commandParameter"></param>
        private void PerformCmdRunSeqScannerCalibration(object commandParameter)
        {
            // Same cast rule as the other handlers: only "Run" and "Stop" have an effect.
            string runOrStop = (string)commandParameter;
            switch (runOrStop)
            {
                case "Run":

                    // As in each handler, a run already in the Start state is refused with a
                    // warning toast instead of being started again.
                    if (_SeqScannerCalibration.RunState == SequenceRunState.Start)
                    {
                        MessageUtil.ShowWarningToast(string.Format(("이미 시퀀스가 Start 상태입니다."), "SeqScannerCalibration"), Log);
                        return;
                    }

                    // The recipe's first FOV, as the scout buttons pass, and vision calibration is on,
                    // over the same 13 by 13 grid as the mark test.
                    SeqScannerCalibration_InitParam initParam = new SeqScannerCalibration_InitParam
                    {
                        FovInfo = VisionRecipeManager.GetFovInfos()[0],
                        IsVisionCalibration = true,
                        ColumnCount = 13,
                        RowCount = 13,
                        UnitLength = 10,
                        TiltingDegree = 0,
                        CheckOffset = 10,
                        MasterPosOffsetX = 0,
                        MasterPosOffsetY = 0,
                    };

                    // Raised before Start for the same reason as in the grid-marking handler.
                    IsSequenceRunning_SeqScannerCalibration = true;
                    _SeqScannerCalibration.Start(initParam, this.OnComplete_SeqScannerCalibration, true);
                    break;

                case "Stop":
                    // Stop is skipped when the calibration sequence is already Ready.
                    if (_SeqScannerCalibration.RunState == SequenceRunState.Ready) return;

                    IsSequenceRunning_SeqScannerCalibration = false;
                    _SeqScannerCalibration.Stop();
                    break;
            }
        }

        /// <summary>
        /// SeqScannerCalibration 완료 후
        /// </summary>
        /// <param name="res"></param>
        private void OnComplete_SeqScannerCalibration(SequenceActionResult res)
        {
            if (res != null)
            {
                // The output type is checked with a pattern match, so a result carrying another
                // parameter type is treated as a failure.
                if (res.Param is SeqScannerCalibration_OutParam spo)
                {
                    if (spo.Success)
                    {
                        IsSequenceRunning_SeqScannerCalibration = false;
                        MessageUtil.ShowSuccessToast(string.Format("Success SeqScannerCalibration"));
                        return;
                    }
                }
            }

            // Fail 인경우.
            IsSequenceRunning_SeqScannerCalibration = false;
            // Failure path; it lowers the calibration flag and shows a warning toast.
            MessageUtil.ShowWarningToast(string.Format("Fail SeqScannerCalibration"));
        }

        #endregion

        #region SeqReceiveCellInfo
        /// <summary>
        /// SeqReceiveCellInfo 명령 처리
        /// </summary>
        /// <param name="commandParameter"></param>
        private void PerformCmdRunSeqReceiveCellInfo(object commandParameter)
        {
            // Same "Run"/"Stop" dispatch as the other handlers.
            string runOrStop = (string)commandParameter;
            switch (runOrStop)
            {
                case "Run":

                    // Refuses a second start while this sequence reports Start.
                    if (_SeqReceiveCellInfo.RunState == SequenceRunState.Start)
                    {
                        MessageUtil.ShowWarningToast(string.Format(("이미 시퀀스가 Start 상태입니다."), "SeqReceiveCellInfo"), Log);
                        return;
                    }

                    // No values are set, so the cell-list sequence starts with the init
                    // parameter's defaults.
                    SeqReceiveCellInfo_InitParam initParam = new SeqReceiveCellInfo_InitParam
                    {

                    };

                    // Flag is raised before starting so that a completion which clears it cannot
                    // be overwritten.
                    IsSequenceRunning_SeqReceiveCellInfo = true;
                    _SeqReceiveCellInfo.Start(initParam, this.OnComplete_SeqReceiveCellInfo, true);
                    break;

                case "Stop":
                    // Nothing happens when the cell-list sequence is already Ready.
                    if (_SeqReceiveCellInfo.RunState == SequenceRunState.Ready) return;

                    IsSequenceRunning_SeqReceiveCellInfo = false;
                    _SeqReceiveCellInfo.Stop();
                    break;
            }
        }

        /// <summary>
        /// SeqReceiveCellInfo 완료 후
        /// </summary>
        /// <param name="res"></param>
        private void OnComplete_SeqReceiveCellInfo(SequenceActionResult res)
        {
            if (res != null)
            {
                // Success requires a SeqReceiveCellInfo_OutParam with Success true.
                if (res.Param is SeqReceiveCellInfo_OutParam spo)
                {
                    if (spo.Success)
                    {
                        IsSequenceRunning_SeqReceiveCellInfo = false;
                        MessageUtil.ShowSuccessToast(string.Format("Success SeqReceiveCellInfo"));
                        return;
                    }
                }
            }

            // Fail 인경우.
            IsSequenceRunning_SeqReceiveCellInfo = false;
            // Shown for every outcome that is not a confirmed success, after the flag is cleared.
            MessageUtil.ShowWarningToast(string.Format("Fail SeqReceiveCellInfo"));
        }

        #endregion

        #region SeqReportCellResult

        /// <summary>
        /// SeqReportCellResult 명령 처리
        /// </summary>
        /// <param name="commandParameter"></param>
        private void PerformCmdRunSeqReportCellResult(object commandParameter)
        {
            // Same "Run"/"Stop" dispatch as the other handlers.
            string runOrStop = (string)commandParameter;
            switch (runOrStop)
            {
                case "Run":

                    // Refuses a second start while the report sequence reports Start.
                    if (_SeqReportCellResult.RunState == SequenceRunState.Start)
                    {
                        MessageUtil.ShowWarningToast(string.Format(("이미 시퀀스가 Start 상태입니다."), "SeqReportCellResult"), Log);
                        return;
                    }

                    // A new EDC object is created on every Run, so each test run of the report
                    // sequence gets its own interface object.
                    SeqReportCellResult_InitParam initParam = new SeqReportCellResult_InitParam
                    {
                        EDC_Interface = new EDC(),
                    };

                    // Flag is raised before starting, as in the other handlers.
                    IsSequenceRunning_SeqReportCellResult = true;
                    _SeqReportCellResult.Start(initParam, this.OnComplete_SeqReportCellResult, true);
                    break;

                case "Stop":
                    // Stop is skipped when the report sequence is already Ready.
                    if (_SeqReportCellResult.RunState == SequenceRunState.Ready) return;

                    IsSequenceRunning_SeqReportCellResult = false;
                    _SeqReportCellResult.Stop();
                    break;
            }
        }

        /// <summary>
        /// SeqReportCellResult 완료 후
        /// </summary>
        /// <param name="res"></param>
        private void OnComplete_SeqReportCellResult(SequenceActionResult res)
        {
            if (res != null)
            {
                // Success requires a SeqReportCellResult_OutParam whose Success is true.
                if (res.Param is SeqReportCellResult_OutParam spo)
                {
                    if (spo.Success)
                    {
                        IsSequenceRunning_SeqReportCellResult = false;
                        MessageUtil.ShowSuccessToast(string.Format("Success SeqReportCellResult"));
                        return;
                    }
                }
            }

            // Fail 인경우.
            IsSequenceRunning_SeqReportCellResult = false;
            // Failure path for the report sequence; it clears the flag and shows a warning.
            MessageUtil.ShowWarningToast(string.Format("Fail SeqReportCellResult"));
        }

        #endregion

        #region SeqScoutFlyingVision
        /// <summary>
        /// SeqScoutFlyingVision 명령 처리
        /// </summary>
        /// <param name="commandParameter"></param>
        private void PerformCmdRunSeqScoutFlyingVision(object commandParameter)
        {
            // Same "Run"/"Stop" dispatch as the other handlers.
            string runOrStop = (string)commandParameter;
            switch (runOrStop)
            {
                case "Run":

                    // Refuses a second start while the flying-vision sequence reports Start.
                    if (_SeqScoutFlyingVision.RunState == SequenceRunState.Start)
                    {
                        MessageUtil.ShowWarningToast(string.Format(("이미 시퀀스가 Start 상태입니다."), "SeqScoutFlyingVision"), Log);
                        return;
                    }

                    // The first FOV of the vision recipe is indexed directly, so at least one FOV
                    // must exist or indexing throws; the scanner list here is USER_LIST_2, while
                    // the upload test below uses USER_LIST_1.
                    SeqScoutFlyingVision_InitParam initParam = new SeqScoutFlyingVision_InitParam
                    {
                        IsRealTimeScout = false,
                        ScoutSeqParams = new ScoutSeqParams(VisionRecipeManager.GetFovInfos()[0], eDisplayType.SCOUT),
                        SequenceAutoRunCount = 0,
                        WeldingScannerListNo = AuroraLaserScanner.eListNo.USER_LIST_2,
                    };

                    // Flag is raised before starting, as in the other handlers.
                    IsSequenceRunning_SeqScoutFlyingVision = true;
                    _SeqScoutFlyingVision.Start(initParam, this.OnComplete_SeqScoutFlyingVision, true);
                    break;

                case "Stop":
                    // Stop is skipped when the flying-vision sequence is already Ready.
                    if (_SeqScoutFlyingVision.RunState == SequenceRunState.Ready) return;

                    IsSequenceRunning_SeqScoutFlyingVision = false;
                    _SeqScoutFlyingVision.Stop();
                    break;
            }
        }

        /// <summary>
        /// SeqScoutFlyingVision 완료 후
        /// </summary>
        /// <param name="res"></param>
        private void OnComplete_SeqScoutFlyingVision(SequenceActionResult res)
        {
            if (res != null)
            {
                // Success requires a SeqScoutFlyingVision_OutParam whose Success is true.
                if (res.Param is SeqScoutFlyingVision_OutParam spo)
                {
                    if (spo.Success)
                    {
                        IsSequenceRunning_SeqScoutFlyingVision = false;
                        MessageUtil.ShowSuccessToast(string.Format("Success SeqScoutFlyingVision"));
                        return;
                    }
                }
            }

            // Fail 인경우.
            IsSequenceRunning_SeqScoutFlyingVision = false;
            // Failure path for the flying-vision sequence; it clears the flag and shows a warning.
            MessageUtil.ShowWarningToast(string.Format("Fail SeqScoutFlyingVision"));
        }

        #endregion

        #region SeqScoutNormal
        /// <summary>
        /// SeqScoutNormal 명령 처리
        /// </summary>
        /// <param name="commandParameter"></param>
        private void PerformCmdRunSeqScoutNormal(object commandParameter)
        {
            // Same "Run"/"Stop" dispatch as the other handlers.
            string runOrStop = (string)commandParameter;
            switch (runOrStop)
            {
                case "Run":

                    // Refuses a second start while the normal scout sequence reports Start.
                    if (_SeqScoutNormal.RunState == SequenceRunState.Start)
                    {
                        MessageUtil.ShowWarningToast(string.Format(("이미 시퀀스가 Start 상태입니다."), "SeqScoutNormal"), Log);
                        return;
                    }

                    // Uses the same first recipe FOV and SCOUT display type as the flying-vision
                    // test, but sets no list number or auto-run count.
                    SeqScoutNormal_InitParam initParam = new SeqScoutNormal_InitParam
                    {
                        IsRealTimeScout = false,
                        ScoutSeqParams = new ScoutSeqParams(VisionRecipeManager.GetFovInfos()[0], eDisplayType.SCOUT)
                    };

                    // Flag is raised before starting, as in the other handlers.
                    IsSequenceRunning_SeqScoutNormal = true;
                    _SeqScoutNormal.Start(initParam, this.OnComplete_SeqScoutNormal, true);
                    break;

                case "Stop":
                    // Stop is skipped when the normal scout sequence is already Ready.
                    if (_SeqScoutNormal.RunState == SequenceRunState.Ready) return;

                    IsSequenceRunning_SeqScoutNormal = false;
                    _SeqScoutNormal.Stop();
                    break;
            }
        }

        /// <summary>
        /// SeqScoutNormal 완료 후
        /// </summary>
        /// <param name="res"></param>
        private void OnComplete_SeqScoutNormal(SequenceActionResult res)
        {
            if (res != null)
            {
                // Success requires a SeqScoutNormal_OutParam whose Success is true.
                if (res.Param is SeqScoutNormal_OutParam spo)
                {
                    if (spo.Success)
                    {
                        IsSequenceRunning_SeqScoutNormal = false;
                        MessageUtil.ShowSuccessToast(string.Format("Success SeqScoutNormal"));
                        return;
                    }
                }
            }

            // Fail 인경우.
            IsSequenceRunning_SeqScoutNormal = false;
            // Failure path for the normal scout sequence; it clears the flag and shows a warning.
            MessageUtil.ShowWarningToast(string.Format("Fail SeqScoutNormal"));
        }

        #endregion

        #region SeqUploadWeldingList
        /// <summary>
        /// SeqUploadWeldingList 명령 처리
        /// </summary>
        /// <param name="commandParameter"></param>
        private void PerformCmdRunSeqUploadWeldingList(object commandParameter)
        {
            // Same "Run"/"Stop" dispatch as the other handlers.
            string runOrStop = (string)commandParameter;
            switch (runOrStop)
            {
                case "Run":

                    // Refuses a second start while the upload sequence reports Start.
                    if (_SeqUploadWeldingList.RunState == SequenceRunState.Start)
                    {
                        MessageUtil.ShowWarningToast(string.Format(("이미 시퀀스가 Start 상태입니다."), "SeqUploadWeldingList"), Log);
                        return;
                    }

                    // The objects to upload come from layer 0 of the teaching canvas kept in the
                    // constructor, so that layer must exist when Run is pressed; cell offsets are
                    // zero and list start and end are included.
                    SeqUploadWeldingList_InitParam initParam = new SeqUploadWeldingList_InitParam
                    {
                        NeedSetLaserTiming = false,
                        IncludeListStartEnd = true,
                        CellMeasureCenterOffsetX = 0,
                        CellMeasureCenterOffsetY = 0,
                        SelectedDrawObjectList = _ScannerCanvasUserCtrl.Model.Layers[0].Objects,
                        WeldingScannerListNo = AuroraLaserScanner.eListNo.USER_LIST_1
                    };

                    // Flag is raised before starting, as in the other handlers.
                    IsSequenceRunning_SeqUploadWeldingList = true;
                    _SeqUploadWeldingList.Start(initParam, this.OnComplete_SeqUploadWeldingList, true);
                    break;

                case "Stop":
                    // Stop is skipped when the upload sequence is already Ready.
                    if (_SeqUploadWeldingList.RunState == SequenceRunState.Ready) return;

                    IsSequenceRunning_SeqUploadWeldingList = false;
                    _SeqUploadWeldingList.Stop();
                    break;
            }
        }

        /// <summary>
        /// SeqUploadWeldingList 완료 후
        /// </summary>
        /// <param name="res"></param>
        private void OnComplete_SeqUploadWeldingList(SequenceActionResult res)
        {
            if (res != null)
            {
                // Success requires a SeqUploadWeldingList_OutParam whose Success is true.
                if (res.Param is SeqUploadWeldingList_OutParam spo)
                {
                    if (spo.Success)
                    {
                        IsSequenceRunning_SeqUploadWeldingList = false;
                        MessageUtil.ShowSuccessToast(string.Format("Success SeqUploadWeldingList"));
                        return;
                    }
                }
            }

            // Fail 인경우.
            IsSequenceRunning_SeqUploadWeldingList = false;
            // Failure path for the upload sequence; it clears the flag and shows a warning.
            MessageUtil.ShowWarningToast(string.Format("Fail SeqUploadWeldingList"));
        }

        #endregion

        #region SeqTeachingRun
        /// <summary>
        /// SeqTeachingRun 명령 처리
        /// </summary>
        /// <param name="commandParameter"></param>
        private void PerformCmdRunSeqTeachingRun(object commandParameter)
        {
            // Same "Run"/"Stop" dispatch as the other handlers.
            string runOrStop = (string)commandParameter;
            switch (runOrStop)
            {
                case "Run":

                    // Refuses a second start while the teaching-run sequence reports Start.
                    if (_SeqTeachingRun.RunState == SequenceRunState.Start)
                    {
                        MessageUtil.ShowWarningToast(string.Format(("이미 시퀀스가 Start 상태입니다."), "SeqTeachingRun"), Log);
                        return;
                    }

                    // All objects are selected and blowing is off; the blow intervals are filled
                    // with 10 even though UseBlow is false.
                    SeqTeachingRun_InitParam initParam = new SeqTeachingRun_InitParam
                    {
                        UseStream = false,
                        IsObjectSelectAll = true,
                        UseBlow = false,
                        IntervalTimeBlowOn = 10,
                        IntervalTimeBlowOff = 10,
                        NeedSetLaserTiming = false
                    };

                    // Flag is raised before starting, as in the other handlers.
                    IsSequenceRunning_SeqTeachingRun = true;
                    _SeqTeachingRun.Start(initParam, this.OnComplete_SeqTeachingRun, true);
                    break;

                case "Stop":
                    // Stop is skipped when the teaching-run sequence is already Ready.
                    if (_SeqTeachingRun.RunState == SequenceRunState.Ready) return;

                    IsSequenceRunning_SeqTeachingRun = false;
                    _SeqTeachingRun.Stop();
                    break;
            }
        }

        /// <summary>
        /// SeqTeachingRun 완료 후
        /// </summary>
        /// <param name="res"></param>
        private void OnComplete_SeqTeachingRun(SequenceActionResult res)
        {
            if (res != null)
            {
                // Success requires a SeqTeachingRun_OutParam whose Success is true.
                if (res.Param is SeqTeachingRun_OutParam spo)
                {
                    if (spo.Success)
                    {
                        IsSequenceRunning_SeqTeachingRun = false;
                        MessageUtil.ShowSuccessToast(string.Format("Success SeqTeachingRun"));
                        return;
                    }
                }
            }

            // Fail 인경우.
            IsSequenceRunning_SeqTeachingRun = false;
            // Failure path for the teaching run; like every callback here, it lowers its own flag
            // before showing the toast.
            MessageUtil.ShowWarningToast(string.Format("Fail SeqTeachingRun"));
        }

        #endregion

        #endregion
    }
}
