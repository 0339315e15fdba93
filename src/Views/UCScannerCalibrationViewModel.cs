/*
 * Drives the scanner calibration screen. It builds a rotated grid table of target positions, marks
 * a cross at each position with the laser, runs the calibration sequence that fills in measured
 * positions, and writes the table to a data file. Apply rebuilds VisionCorrectionList and stores
 * the applied row and column counts, and both mark-grid and calibration refuse to start while that
 * list is empty. The calibration sequence posts each measurement as an event, which is passed to
 * the dispatcher and written into the matching row. A 100 ms timer runs only while the view is
 * visible and polls scanner position and laser readiness.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Aurora;
using Aurora.Api;
using Aurora.View;
using AuroraLaser;
using AuroraLaserScanner;
using AuroraLBAD;
using MilUI;
using VisionCommon;
using WeldingCommon.Models;
using WeldingCommon.Sequences;
using WeldingCommon.Settings;

namespace WeldingCommon.Views
{
  public class UCScannerCalibrationViewModel : NotifyPropertyChangedBase
    {
      private readonly Logger Log = new Logger("UCScannerCalibrationViewModel");
            
      private readonly IAuroraEnvironment _Aurora;
      private readonly Scanner            _Scanner;
      private readonly Laser              _Laser;
      private readonly LaserConfig        _LaserConfig;
      private readonly ScannerConfig      _ScannerConfig;

      private ISequence _SeqTeachingRun;
      /// <summary>
      /// Each sequence has a matching running flag, raised before Start and cleared on completion
      /// or Stop.
      /// </summary>
      private bool      _IsSequenceRunning_MarkGrid;

      private ISequence _SeqScannerCalibration;
      private bool      _IsSequenceRunning_ScannerCalibration;

      private ObservableCollection<CorrectionUnit>  _SelectedVisionCorrectionList;
      private ObservableCollection<CorrectionUnit>  _VisionCorrectionList;

      private int    _GridRowCount;
      private int    _GridColumnCount;
      /// <summary>
      /// These counts are captured at the last Apply. The calibration sequence receives them rather
      /// than the live GridRowCount and GridColumnCount, so editing the grid fields without
      /// applying does not change the counts it is given.
      /// </summary>
      private int    _AppliedRowCount;
      private int    _AppliedColumnCount;
      private float  _UnitLength;
      private float  _TiltingDegree;
      private double _CurrentX;
      private double _CurrentY;
      private double _MPosOffsetX;
      private double _MPosOffsetY;
      private double _OffsetThreshold;
      private bool   _IsVisionCalibration;

      private double _MarkPower;
      private double _MarkSpeed;
      private double _MarkLength;
      /// <summary>
      /// Mark frequency and pulse width start at 1000 and 1,000,000 here and, unlike the other mark
      /// settings, are not set by InitVariable.
      /// </summary>
      private double _MarkFreq = 1000;
      private double _MarkPulseWidth = 1000 * 1000;

      private bool   _LaserStatus;
      private int    _SelectedIndex;
      private bool   _Is1StepCalibration;

      private FovInfo      _FovInfo;
      private CameraDisplay _CameraDisplay;

      /// <summary>
      /// The timer is created in the constructor but is started and stopped only by VisibleChanged.
      /// </summary>
      private readonly DispatcherTimer _MonitorTimer;

      public ICommand CMD_VisibleChanged { get; }
      public ICommand CMD_ApplyGridItems { get; }
      public ICommand CMD_SaveDataFile { get; }
      public ICommand CMD_RunCorreXionPro { get; }

      public ICommand CMD_RunMarkGrid { get; }
      public ICommand CMD_StopMarkGrid { get; }
      public ICommand CMD_RunScannerCalibration { get; }
      public ICommand CMD_StopScannerCalibration { get; }

      public bool IsSequenceRunning_MarkGrid
      {
         get => _IsSequenceRunning_MarkGrid;
         set => SetProperty(ref _IsSequenceRunning_MarkGrid, value);
      }

      public bool IsSequenceRunning_ScannerCalibration
      {
         get => _IsSequenceRunning_ScannerCalibration;
         set => SetProperty(ref _IsSequenceRunning_ScannerCalibration, value);
      }

      public ObservableCollection<CorrectionUnit> SelectedVisionCorrectionList
      {
         get => _SelectedVisionCorrectionList;
         set
         {
            SetProperty(ref _SelectedVisionCorrectionList, value);
         }
      }

      public ObservableCollection<CorrectionUnit> VisionCorrectionList
      {
         get => _VisionCorrectionList;
         set => SetProperty(ref _VisionCorrectionList, value);
      }

        public int GridRowCount
      {
         get => _GridRowCount;
         set => SetProperty(ref _GridRowCount, value);
      }
      public int GridColumnCount
      {
         get => _GridColumnCount;
         set => SetProperty(ref _GridColumnCount, value);
      }
      public float UnitLength
      {
         get => _UnitLength;
         set => SetProperty(ref _UnitLength, value);
      }
      public float TiltingDegree
      {
         get => _TiltingDegree;
         set => SetProperty(ref _TiltingDegree, value);
      }
      public double CurrentX
      {
         get => _CurrentX;
         set => SetProperty(ref _CurrentX, value);
      }
      public double CurrentY
      {
         get => _CurrentY;
         set => SetProperty(ref _CurrentY, value);
      }
      public double MPosOffsetX
      {
         get => _MPosOffsetX;
         set => SetProperty(ref _MPosOffsetX, value);
      }
      public double MPosOffsetY
      {
         get => _MPosOffsetY;
         set => SetProperty(ref _MPosOffsetY, value);
      }
      public double OffsetThreshold
      {
         get => _OffsetThreshold;
         set => SetProperty(ref _OffsetThreshold, value);
      }
      public bool IsVisionCalibration
      {
         get => _IsVisionCalibration;
         set => SetProperty(ref _IsVisionCalibration, value);
      }

      public double MarkPower
      {
         get => _MarkPower;
         set => SetProperty(ref _MarkPower, value);
      }
      public double MarkSpeed
      {
         get => _MarkSpeed;
         set => SetProperty(ref _MarkSpeed, value);
      }
      public double MarkLength
      {
         get => _MarkLength;
         set => SetProperty(ref _MarkLength, value);
      }
      public double MarkFreq
      {
         get => _MarkFreq;
         set => SetProperty(ref _MarkFreq, value);
      }
      public double MarkPulseWidth
      {
         get => _MarkPulseWidth;
         set => SetProperty(ref _MarkPulseWidth, value);
      }

      public bool LaserStatus
      {
         get => _LaserStatus;
         set => SetProperty(ref _LaserStatus, value);
      }

      public int SelectedIndex
      {
         get => _SelectedIndex;
         set => SetProperty(ref _SelectedIndex, value);
      }

      public bool Is1StepCalibration
      {
         get => _Is1StepCalibration;
         set => SetProperty(ref _Is1StepCalibration, value);
      }

      /// <summary>
      /// Looks up the scanner and laser by device name and their configs by DeviceId, takes the
      /// first FOV info and its line-grab display, and resolves both sequences by name. The lists
      /// are created before InitVariable runs and the commands are bound, and the timer is left
      /// stopped.
      /// </summary>
      public UCScannerCalibrationViewModel(IAuroraEnvironment aurora)
      {
         _Aurora = aurora;
         _Scanner = _Aurora.DeviceManager["Scanner"] as Scanner;
         _Laser = _Aurora.DeviceManager["Laser"] as Laser;
         _LaserConfig = _Aurora.DeviceManager.GetDeviceConfig(_Laser.DeviceId) as LaserConfig;
         _ScannerConfig = _Aurora.DeviceManager.GetDeviceConfig(_Scanner.DeviceId) as ScannerConfig;

         _SeqScannerCalibration = _Aurora.SequenceEntry["SeqScannerCalibration"];

         _FovInfo = VisionRecipeManager.GetFovInfos().FirstOrDefault();
         _CameraDisplay = CameraDisplayManager.GetDisplay(_FovInfo, eDisplayType.LineGrab) as CameraDisplay;
         _SeqTeachingRun = _Aurora.SequenceEntry["SeqTeachingRun"];

         VisionCorrectionList = new ObservableCollection<CorrectionUnit>();
         SelectedVisionCorrectionList = new ObservableCollection<CorrectionUnit>();
         InitVariable();
         CMD_VisibleChanged = new DelegateCommand(VisibleChanged);
         CMD_ApplyGridItems = new DelegateCommand(PerformCmdApplyGridItems);
         CMD_SaveDataFile = new DelegateCommand(PerformCmdSaveDataFile);
         CMD_RunCorreXionPro = new DelegateCommand(PerformCmdRunCorreXionPro);
         CMD_RunMarkGrid = new DelegateCommand(PerformCmdRunMarkGrid);
         CMD_StopMarkGrid = new DelegateCommand(PerformCmdStopMarkGrid);
         CMD_RunScannerCalibration = new DelegateCommand(PerformCmdRunScannerCalibration);
         CMD_StopScannerCalibration = new DelegateCommand(PerformCmdStopScannerCalibration);


         _MonitorTimer = new DispatcherTimer();
         _MonitorTimer.Tick += OnMonitoring;
         _MonitorTimer.Interval = TimeSpan.FromMilliseconds(100);

         // Events tagged SeqScannerCalibration are observed on the dispatcher, so the rows bound
         // to the UI are changed only on the UI thread.
         _Aurora.EventObservable.AsObservable("SeqScannerCalibration").ObserveOnDispatcher().Subscribe(x => OnUpdateCorrectionTable(x));
      }

      private void InitVariable()
      {
         // The default grid is 13 x 13 at spacing 10. With the centring formula this spans -60 to
         // 60 on each axis: (13 - 1) / 2 = 6, so 10 * (0 - 6) = -60 and 10 * (12 - 6) = 60.
         GridRowCount = 13;
         GridColumnCount = 13;

         UnitLength = 10;
         TiltingDegree = 0;
         MPosOffsetX = 0;
         MPosOffsetY = 0;
         OffsetThreshold = 0.01;
         IsVisionCalibration = true;

         MarkPower = 10.0;
         MarkSpeed = 100.0;
         MarkLength = 10.0;

         LaserStatus = false;
      }

      private void VisibleChanged(object obj)
      {
         // The binding must pass a bool here. The timer polls only while the view is visible.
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
         if (_Scanner != null)
         {
            // Position and laser readiness are re-read on every tick. LaserStatus is the value
            // that mark-grid checks before it starts.
            _Scanner.GetXYPos(out double x, out double y);
            CurrentX = x;
            CurrentY = y;
         }

         if (_Laser.GetLaserReady())
         {
            LaserStatus = true;
         }
         else
         {
            LaserStatus = false;
         }
      }

      private void OnUpdateCorrectionTable(EventMessage obj)
      {
         // Upositionindex is the flat list index. In this table that is column index times row
         // count plus row index, matching the build order in InitializeDataGridViewItem.
         if (obj.Param is UpdateDataGridItem updateDataGridItem)
         {
            VisionCorrectionList[updateDataGridItem.Upositionindex].VisionX = updateDataGridItem.UVisionX;
            VisionCorrectionList[updateDataGridItem.Upositionindex].VisionY = updateDataGridItem.UVisionY;
         }
      }

      private void PerformCmdApplyGridItems(object obj)
      {
         try
         {
            // The grid is rebuilt before the counts are recorded, so an exception thrown by this
            // call leaves the previous applied counts in place.
            InitializeDataGridViewItem(GridColumnCount, GridRowCount, UnitLength, TiltingDegree);
            _AppliedColumnCount = GridColumnCount;
            _AppliedRowCount = GridRowCount;
         }
         catch (Exception e)
         {
            MessageUtil.ShowErrorToast(e.Message);
         }
      }

      private void PerformCmdSaveDataFile(object obj)
      {
         try
         {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.InitialDirectory = @"D:\LASA.eqpdata\Scanner\Correction";
            saveFileDialog.DefaultExt = "dat";
            saveFileDialog.Filter = "data 파일 (*.dat)|*.dat";  //파일형식 필터
            saveFileDialog.Title = "data 파일 저장";

            if (saveFileDialog.ShowDialog() == true)
            {
               // The false argument overwrites any existing file, and Encoding.Default writes in
               // the system's default code page.
               using (StreamWriter sw = new StreamWriter(saveFileDialog.FileName, false, Encoding.Default))
               {
                  // The file whose name is written depends on IsVisionCalibration: the vision
                  // correction file when true, the laser correction file otherwise. Only the file
                  // name is written, not its path.
                  string oldCorrectionFile = IsVisionCalibration ? _Scanner.Config.CorrectionFile : _Scanner.Config.LaserCorrectionFile;
                  var oldCorrectionFileInfo = new FileInfo(oldCorrectionFile);
                  sw.WriteLine(string.Format("OLDCTFILE\t=  {0}", oldCorrectionFileInfo.Name));
                  sw.WriteLine(string.Format("NEWCTFILE\t=  NewCorrectionTable.ct5"));

                  sw.WriteLine(string.Format($"\r\nTOLERANCE\t=  1.0"));

                  // The scale factor is rounded to the nearest whole number before it is written
                  // as NEWCAL. For example, 12345.6 becomes 12346.
                  uint scaleXYFactor = (uint)Math.Round(_Scanner.Config.ScaleXYFactor);
                  sw.WriteLine(string.Format($"\r\nNEWCAL\t=  {scaleXYFactor}"));
                  sw.WriteLine(string.Format($"\r\n// RTC-X [Bit] RTC-Y[Bit] REAL-X[mm] REAL-Y[mm]\r\n"));

                  double visionX = 0.0;
                  double visionY = 0.0;
                  double masterX = 0.0;
                  double masterY = 0.0;

                  // Writes one tab-separated line per cell, in list order: vision X, vision Y,
                  // master X, master Y. Doubles use default formatting, so the current culture's
                  // decimal separator is used.
                  for (int i = 0; i < VisionCorrectionList.Count; i++)
                  {
                     visionX = Convert.ToDouble(VisionCorrectionList[i].VisionX);
                     visionY = Convert.ToDouble(VisionCorrectionList[i].VisionY);
                     masterX = Convert.ToDouble(VisionCorrectionList[i].MasterX);
                     masterY = Convert.ToDouble(VisionCorrectionList[i].MasterY);

                     sw.WriteLine(string.Format($"{visionX}\t{visionY}\t{masterX}\t{masterY}"));
                  }
               }
            }
         }
         catch (Exception ex)
         {
            Log.E(string.Format($"{ex.Message}"), "PerformCmdSaveDataFile");
         }
      }

      private void PerformCmdRunCorreXionPro(object obj)
      {
         // Builds the tool path from the DATA_PATH app setting. When the executable is absent, the
         // method only logs.
         var strPath = System.Configuration.ConfigurationManager.AppSettings.Get("DATA_PATH");
         string filePath = System.IO.Path.Combine(strPath, @"_device", @"_scanner", @"correXionPro.exe");
         if (System.IO.File.Exists(filePath))
         {
            System.Diagnostics.Process.Start(filePath);
         }
         else
         {
            Log.I("correXionPro is not exist", "PerformCmdRunCorreXionPro");
            return;
         }
      }

      private void PerformCmdRunMarkGrid(object obj)
      {

        // The guards run in this order: marking on the fly must be off, the table must be applied,
        // the laser must be ready, the user must confirm, the sequence must not already be
        // started, and a recipe model must be selected.
        if (_ScannerConfig.UseMarkingOnTheFly)
        {
            MessageUtil.ShowWarningToast($"Please Check Marking on the Fly(MOTF)");
            return;
        }

        if ((VisionCorrectionList.Count <= 0) || (LaserStatus == false))
        {
            MessageUtil.ShowWarningToast($"Please Check DataCorrection or LaserStatus or LaserCalType");
            return;
        }

        bool result = MessageUtil.ShowYesNoMessageDialog(title: $"Laser Calibration", message: $"Start Laser Calibration Sequence?");
        if (result == false)
        {
            return;
        }

        if (_SeqTeachingRun.RunState == SequenceRunState.Start)
        {
            MessageUtil.ShowWarningToast($"이미 시퀀스가 Start 상태입니다.", Log);
            return;
        }

        var taskResult = EquipmentSpecificModelUtil.GetCurrentRecipeEquipmentSpecificModel();
        if (taskResult.Item2 == null)
        {
            MessageUtil.ShowWarningToast($"선택된 model 이 없습니다.");
            return;
        }

        int intervalTimeBlowOn = 0;
        int intervalTimeBlowOff = 0;
        // The blow intervals are passed as 0 when the model does not use blow.
        if (taskResult.Item2.UseBlow)
        {
            intervalTimeBlowOn = taskResult.Item2.IntervalTimeBlowOn;
            intervalTimeBlowOff = taskResult.Item2.IntervalTimeBlowOff;
        }


        // The sequence marks the external cross objects built by CreateLinesForCalibration instead
        // of its own, and is told not to set laser timing.
        var seqParam = new SeqTeachingRun_InitParam()
        {
          IsUseExternalObjects = true,
          ExternalObjects = CreateLinesForCalibration(),
          UseStream = taskResult.Item2.UseStream,
          UseBlow = taskResult.Item2.UseBlow,
          IntervalTimeBlowOn = intervalTimeBlowOn,
          IntervalTimeBlowOff = intervalTimeBlowOff,
          NeedSetLaserTiming = false
        };

        // The flag is raised before Start. It is cleared again in OnCompleteMarkGrid or
        // PerformCmdStopMarkGrid.
        IsSequenceRunning_MarkGrid = true;
        _SeqTeachingRun.Start(seqParam, OnCompleteMarkGrid, true);
      }

      private void OnCompleteMarkGrid(SequenceActionResult res)
      {
         // A null result, a different param type or Success false all count as failure. The
         // running flag is cleared in both branches.
         if (res is not null && res.Param is SeqTeachingRun_OutParam param && param.Success == true)
         {
            IsSequenceRunning_MarkGrid = false;
            MessageUtil.ShowSuccessToast($"Success SeqMarkGrid");
            return;
         }

        IsSequenceRunning_MarkGrid = false;
        MessageUtil.ShowWarningToast($"Fail SeqMarkGrid");
      }

      private void PerformCmdStopMarkGrid(object obj)
      {
        // There is nothing to stop while the sequence is Ready. Otherwise the flag is cleared
        // before Stop is requested.
        if (_SeqTeachingRun.RunState == SequenceRunState.Ready)
        {
            return;
        }

        IsSequenceRunning_MarkGrid = false;
        _SeqTeachingRun.Stop();
      }

      private void PerformCmdRunScannerCalibration(object obj)
      {
        if (_ScannerConfig.UseMarkingOnTheFly)
        {
            MessageUtil.ShowWarningToast($"Please Check Marking on the Fly(MOTF)");
            return;
        }
        // Unlike mark-grid, calibration does not check LaserStatus before it starts.
        if (VisionCorrectionList.Count <= 0)
        {
            MessageUtil.ShowWarningToast($"\"Please Check Data Correction apply");
            return;
        }

        bool result = MessageUtil.ShowYesNoMessageDialog(title: $"Scanner Calibration", message: $"Start Scanner Calibration Sequence?\nCheck Calibration Type\nTo calibrate after MarkGrid, CalType set to Laser");
        if (result == false)
        {
            return;
        }

        if (_SeqScannerCalibration.RunState == SequenceRunState.Start)
        {
            MessageUtil.ShowWarningToast($"이미 시퀀스가 Start 상태입니다.", Log);
            return;
        }

        // Row and column counts come from the last Apply, while UnitLength, TiltingDegree, the
        // threshold and the offsets are read live. SelectedIndex is passed as the one-step index
        // together with the one-step flag.
        SeqScannerCalibration_InitParam seqParam = new SeqScannerCalibration_InitParam()
        {
           FovInfo = _FovInfo,
           IsVisionCalibration = IsVisionCalibration,
           ColumnCount = _AppliedColumnCount,
           RowCount = _AppliedRowCount,
           UnitLength = UnitLength,
           TiltingDegree = TiltingDegree,
           CheckOffset = OffsetThreshold,
           MasterPosOffsetX = MPosOffsetX,
           MasterPosOffsetY = MPosOffsetY,

           Is1StepCalibration = Is1StepCalibration,
           oneStepCalibrationIndex = SelectedIndex
        };

        IsSequenceRunning_ScannerCalibration = true;
        _SeqScannerCalibration.Start(seqParam, OnCompleteScannerCalibration, true);
      }
      
      private void OnCompleteScannerCalibration(SequenceActionResult res)
      {
         if (res is not null && res.Param is SeqScannerCalibration_OutParam param && param.Success == true)
         {
            IsSequenceRunning_ScannerCalibration = false;
            MessageUtil.ShowSuccessToast($"Success SeqScannerCalibration");
            return;
         }

         IsSequenceRunning_ScannerCalibration = false;
         MessageUtil.ShowWarningToast($"Fail SeqScannerCalibration");
      }

      private void PerformCmdStopScannerCalibration(object obj)
      {
         if (_SeqScannerCalibration.RunState == SequenceRunState.Ready)
         {
            return;
         }

         IsSequenceRunning_ScannerCalibration = false;
         _SeqScannerCalibration.Stop();
      }

      /// <summary>
      /// Rebuilds the table column by column with rows inside, so cell (i, j) sits at index i *
      /// rowCount + j. Each point is centred on the origin and then rotated by tiltingDegree with
      /// the standard rotation formula. For example, 4 columns at spacing 10 give X = 10 * (i -
      /// 1.5), that is -15, -5, 5 and 15. With a 90 degree tilt, a point (x, y) becomes (-y, x).
      /// Any exception shows a dialog instead of being thrown.
      /// </summary>
      private void InitializeDataGridViewItem(int columnCount, int rowCount, float unitLength, float tiltingDegree)
      {
        try
        {
            VisionCorrectionList.Clear();
            for (int i = 0; i < columnCount; i++)
            {
                for (int j = 0; j < rowCount; j++)
                {
                    var item = new CorrectionUnit();
                    item.Column = i + 1;
                    item.Row = j + 1;

                    var oriX = unitLength * (i % columnCount - (columnCount - 1) / 2.0f);
                    var oriY = unitLength * (j % rowCount - (rowCount - 1) / 2.0f);

                    var rotatedX = oriX * (float)Math.Cos(tiltingDegree * Math.PI / 180) - oriY * (float)Math.Sin(tiltingDegree * Math.PI / 180);
                    var rotatedY = oriX * (float)Math.Sin(tiltingDegree * Math.PI / 180) + oriY * (float)Math.Cos(tiltingDegree * Math.PI / 180);

                    item.MasterX = rotatedX;
                    item.MasterY = rotatedY;
                    item.VisionX = 0;
                    item.VisionY = 0;

                    VisionCorrectionList.Add(item);
                }
            }
        }
        catch (Exception)
        {
            MessageUtil.CreateAndShowMessageDialog("Correction", "Init Table Fail.");
            return;
        }
      }
      /// <summary>
      /// After the user confirms, jumps the scanner to the master position of the row at
      /// SelectedIndex.
      /// </summary>
      public void MoveScanner()
      {
         double X = VisionCorrectionList[SelectedIndex].MasterX;
         double Y = VisionCorrectionList[SelectedIndex].MasterY;
         bool result = MessageUtil.ShowYesNoMessageDialog(title: $"Scanner", message: $"Move Scanner to Postion(X : {X}, Y: {Y}) of Selected Cell?");
         if (result == true)
         {
            _Scanner.JumpAbs(X, Y);
         }
      }

     /// <summary>
     /// Builds a cross at each grid point, using the same centring and rotation as the table. It
     /// reads the live grid fields, not the applied counts. Each cross is a horizontal line and a
     /// vertical line of MarkLength through the point, and these arms are not rotated. A 13 x 13
     /// grid gives 169 points and 338 lines.
     /// </summary>
     private List<CoreUnit.Control.UserControl.Canvas.IDrawObject> CreateLinesForCalibration()
     {
         var parameter = new CoreUnit.Scanner.UserControl.ScannerCanvas.ScannerParam();
         // MarkPower is treated as a percentage of LaserPowerCalParam.MaxCenterPower and truncated
         // by the uint cast, so 10 gives one tenth of it.
         parameter.LaserPower1 = (uint)(MarkPower / 100 * LaserPowerCalParam.MaxCenterPower);
         parameter.LaserPower2 = 0;
         parameter.MarkSpeed = MarkSpeed;
         parameter.JumpSpeed = 1000.0;
         parameter.LaserFrequency = MarkFreq;
         parameter.LaserPulseDuration = (uint)MarkPulseWidth;
         parameter.MarkDelay = 200;
         parameter.JumpDelay = 200;
         parameter.PolygonDelay = 200;
         // Parameter slot 127 is shared and is overwritten on every call, and every line below
         // refers to it.
         CoreUnit.Scanner.UserControl.ScannerCanvas.ScannerCanvasUserCtrl.ScannerParams[127] = parameter;

         List<System.Drawing.PointF> pointF = new List<System.Drawing.PointF>();
         var ptX = 0.0f;
         var ptY = 0.0f;

         for (int i = 0; i < GridColumnCount; i++)
         {
            ptX = UnitLength * (i % GridColumnCount - (GridColumnCount - 1) / 2.0f);
            for (int j = 0; j < GridRowCount; j++)
            {
               ptY = UnitLength * (j % GridRowCount - (GridRowCount - 1) / 2.0f);
               var rad = TiltingDegree * Math.PI / 180;
               pointF.Add(new System.Drawing.PointF(ptX * (float)Math.Cos(rad) - ptY * (float)Math.Sin(rad), ptX * (float)Math.Sin(rad) + ptY * (float)Math.Cos(rad)));
            }
         }
         List<CoreUnit.Control.UserControl.Canvas.IDrawObject> lineAddedToCanvas = new List<CoreUnit.Control.UserControl.Canvas.IDrawObject>();
         for (int i = 0; i < pointF.Count; i++)
         {
            CoreUnit.Control.UserControl.Canvas.Line line = new CoreUnit.Control.UserControl.Canvas.Line();
            {
               line.Enabled = true;
               line.Selected = true;
               line.ObjectOffset = new System.Drawing.PointF(0, 0);
               line.ScannerParamNo = 127;
               line.P1 = new CoreUnit.Control.UserControl.Canvas.UnitPoint(pointF[i].X - MarkLength * 0.5, pointF[i].Y);
               line.P2 = new CoreUnit.Control.UserControl.Canvas.UnitPoint(pointF[i].X + MarkLength * 0.5, pointF[i].Y);
               lineAddedToCanvas.Add(line);
            }

            line = new CoreUnit.Control.UserControl.Canvas.Line();
            {
               line.Enabled = true;
               line.Selected = true;
               line.ObjectOffset = new System.Drawing.PointF(0, 0);
               line.ScannerParamNo = 127;
               line.P1 = new CoreUnit.Control.UserControl.Canvas.UnitPoint(pointF[i].X, pointF[i].Y - MarkLength * 0.5);
               line.P2 = new CoreUnit.Control.UserControl.Canvas.UnitPoint(pointF[i].X, pointF[i].Y + MarkLength * 0.5);
               lineAddedToCanvas.Add(line);
            }
         }

         foreach (var item in lineAddedToCanvas)
         {
            // Writes each line's endpoints to the debug output only.
            System.Diagnostics.Debug.WriteLine(string.Format("Objects : ({0},{1})->({2},{3})", item.PF1.X, item.PF1.Y, item.PF2.X, item.PF2.Y));
         }
         return lineAddedToCanvas;
     }
   }
}
