/*
 * Drives a laser power calibration screen. It activates the scanner and power meter taken from the
 * device manager, samples the meter on a dispatcher timer while the view is visible, and fires a
 * timed laser emission through a scanner point list. InitializeTable builds a three-column
 * DataTable of index, desired power and calibrated power. ChartApply plots that table and saves it
 * for the selected beam. The slider value (0 to nSliderMax) is the shared state:
 * SlinderValueChanged turns it into percent, volts and watts, and ControlValueChanged sets it back
 * from a typed value, with the table's second-to-last CalibratedPower acting as full-scale watts.
 */
using Aurora;
using Aurora.Api;
using Aurora.Api.Manager;
using Aurora.View;
using AuroraIO;
using AuroraLBAD;
using AuroraLight;
using AuroraLaserScanner;
using AuroraMotionBoard;
using AuroraPLC;
using AuroraPowerMeter;
using AuroraUIComponent.Chart;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OpenCvSharp;
using OpenCvSharp.WpfExtensions;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Reactive;
using System.Security.RightsManagement;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Xceed.Wpf.Toolkit.PropertyGrid;
using System.Runtime.CompilerServices;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Linq;
using System.Windows.Threading;

namespace WeldingCommon.Views
{
    internal class UCPowerCalibrationViewModel : NotifyPropertyChangedBase
    {
        private readonly Logger Log = LogManager.CreateLogger<UCPowerCalibration>();

        private bool _radioBeamTypeCenterChecked;
        public bool radioBeamTypeCenterChecked
        {
            get { return _radioBeamTypeCenterChecked; }
            set { SetProperty(ref _radioBeamTypeCenterChecked, value); }
        }

        private bool _radioBeamTypeRingChecked;
        public bool radioBeamTypeRingChecked
        {
            get { return _radioBeamTypeRingChecked; }
            set { SetProperty(ref _radioBeamTypeRingChecked, value); }
        }

        private double _dbPercent;
        public double dbPercent
        {
            get { return _dbPercent; }
            set { SetProperty(ref _dbPercent, value); }
        }
        private double _dbVoltage;
        public double dbVoltage
        {
            get { return _dbVoltage; }
            set { SetProperty(ref _dbVoltage, value); }
        }
        private double _dbWatt;
        public double dbWatt
        {
            get { return _dbWatt; }
            set { SetProperty(ref _dbWatt, value); }
        }
        private string _cbOutputControl;
        public string cbOutputControl
        {
            get { return _cbOutputControl; }
            set { SetProperty(ref _cbOutputControl, value); }
        }
        private double _dbControlValue;
        public double dbControlValue
        {
            get { return _dbControlValue; }
            set { SetProperty(ref _dbControlValue, value); }
        }
        private string _strControlUnit;
        public string strControlUnit
        {
            get { return _strControlUnit; }
            set { SetProperty(ref _strControlUnit, value); }
        }

        private int _nSliderValue;
        public int nSliderValue
        {
            get { return _nSliderValue; }
            set { SetProperty(ref _nSliderValue, value); }
        }
        private int _nSliderMax;
        public int nSliderMax
        {
            get { return _nSliderMax; }
            set { SetProperty(ref _nSliderMax, value); }
        }
        private int _nPowerReadingTime;
        public int nPowerReadingTime
        {
            get { return _nPowerReadingTime; }
            set { SetProperty(ref _nPowerReadingTime, value); }
        }
        private int _nSamplingPeriod;
        public int nSamplingPeriod
        {
            get { return _nSamplingPeriod; }
            set { SetProperty(ref _nSamplingPeriod, value); }
        }
        private double _dbAveragePower;
        public double dbAveragePower
        {
            get { return _dbAveragePower; }
            set { SetProperty(ref _dbAveragePower, value); }
        }
        private double _dbPeakPower;
        public double dbPeakPower
        {
            get { return _dbPeakPower; }
            set { SetProperty(ref _dbPeakPower, value); }
        }
        private int _nSampingCount;
        public int nSampingCount
        {
            get { return _nSampingCount; }
            set { SetProperty(ref _nSampingCount, value); }
        }
        private int _nInterval;
        public int nInterval
        {
            get { return _nInterval; }
            set { SetProperty(ref _nInterval, value); }
        }
        private int _nMaximumPower;
        public int nMaximumPower
        {
            get { return _nMaximumPower; }
            set { SetProperty(ref _nMaximumPower, value); }
        }

        /// <summary>
        /// Passed as the output channel to WriteDA in SetLaserPower.
        /// </summary>
        private uint m_beamMode { get; set; }
        private DataTable _CalibrationDataTable;
        public DataTable CalibrationDataTable
        {
            get { return _CalibrationDataTable; }
            set { SetProperty(ref _CalibrationDataTable, value); }
        }

        /// <summary>
        /// Column positions of CalibrationDataTable, in the same order that InitializeTable adds
        /// its columns.
        /// </summary>
        private enum eColumnIndex
        {
            index,
            DesiredPower,
            CalibratedPower
        }

        /// <summary>
        /// PowerMeterChart receives live meter samples from OnMonitoring, while Series holds the
        /// desired and calibrated curves that ChartApply rebuilds from the table.
        /// </summary>
        public UCLineChartViewModel PowerMeterChart { get; }
        public ObservableCollection<ISeries> Series { get; set; }
        public LiveChartsCore.SkiaSharpView.Axis[] XAxes { get; set; }
        public LiveChartsCore.SkiaSharpView.Axis[] YAxes { get; set; }
        public SolidColorPaint LegendTextPaint { get; set; }

        private Scanner m_Scanner;
        private readonly IDeviceManager DeviceManager;
        private readonly PowerMeter powermeter;
        private readonly DispatcherTimer MonitorTimer;


        public ICommand CMD_VisibleChanged { get; }
        public ICommand EH_ComboBoxIndexChanged { get; }
        public ICommand CMD_PowerReading { get; }
        public ICommand CMD_StopEmission { get; }
        public ICommand CMD_Apply { get; }
        public ICommand CMD_AutoSet { get; }
        public ICommand CMD_InitializeTable { get; }
        public ICommand SELECT_BeamType { get; }
        public bool IsVisible { get; set; } = false;

        public UCPowerCalibrationViewModel(IAuroraEnvironment aurora)
        {
            // The devices are fetched and activated before the defaults and the timer are set, so
            // a missing scanner stops construction here.
            DeviceManager = aurora.DeviceManager;
            powermeter = DeviceManager[CommonDeviceIds.PowerMeter] as PowerMeter;
            InitializeScanner();
            InitializePowerMeter();

            nSliderMax = 10000;
            nInterval = 10;
            // MaxCenterPower is cast to int, so any fraction is dropped before it becomes the
            // default top power for InitializeTable.
            nMaximumPower = (int)Settings.LaserPowerCalParam.MaxCenterPower;
            nSamplingPeriod = 100;
            nPowerReadingTime = 10000;
            radioBeamTypeCenterChecked = true;

            // The power meter is sampled every sampling period while the view is visible.
            MonitorTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(nSamplingPeriod) };
            MonitorTimer.Tick += OnMonitoring;

            PowerMeterChart = new UCLineChartViewModel();
            // Series[0] and Series[1] must keep ObservableCollection<ObservablePoint> values,
            // because ChartApply casts them back to that type to refill them.
            Series = new ObservableCollection<ISeries>
            {
                new LineSeries<ObservablePoint> { Name = "DesiredPower", Values = new ObservableCollection<ObservablePoint>() },
                new LineSeries<ObservablePoint> { Name = "CalibratedPower", Values = new ObservableCollection<ObservablePoint>() }
            };
            XAxes = new[] { new Axis { Name = "Index" } };
            YAxes = new[] { new Axis { Name = "Power" } };
            LegendTextPaint = new SolidColorPaint(SKColors.Black);

            CMD_VisibleChanged = new DelegateCommand(VisibleChange);
            // The command parameter goes through Convert.ToInt32, so the view may pass the
            // selected index as any convertible value.
            EH_ComboBoxIndexChanged = new DelegateCommand(obj => ComboBoxIndexChanged(Convert.ToInt32(obj)));
            CMD_PowerReading = new DelegateCommand(PowerReading);
            CMD_StopEmission = new DelegateCommand(StopEmission);
            CMD_Apply = new DelegateCommand(ChartApply);
            CMD_AutoSet = new DelegateCommand(ChartAutoSet);
            CMD_InitializeTable = new DelegateCommand(InitializeTable);
            SELECT_BeamType = new DelegateCommand(SelecteBeamType);
        }

        private void InitializePowerMeter()
        {
            if (powermeter != null)
            {
                if (!powermeter.IsActivated)
                    powermeter.Activate();
            }
        }
        private void InitializeScanner()
        {
            // A missing "Scanner" device, or one of another type, leaves m_Scanner null, and the
            // IsSimul read below then throws out of the constructor.
            m_Scanner = DeviceManager["Scanner"] as Scanner;

            // A simulated scanner is never activated; SetLaserPower and StopEmission check IsSimul
            // before touching the hardware.
            if (m_Scanner.IsSimul)
            {
                return;
            }
            if (!m_Scanner.IsActivated)
                m_Scanner.Activate();
        }

        private void UpdateTableFromCalibrationData()
        {
            
        }

        private void VisibleChange(object obj)
        {
            // The parameter is unboxed straight to bool; a null or non-bool value throws here,
            // because this method has no catch.
            var Visible = (bool)obj;

            if (Visible)
                MonitorTimer.Start();
            else
                MonitorTimer.Stop();
        }

        /// <summary>
        /// Runs on the dispatcher thread at each timer tick, so the property updates and any
        /// message box happen on the UI thread.
        /// </summary>
        private void OnMonitoring(object sender, EventArgs e)
        {
            try
            {
                // Average and peak of the samples read since the last emission started.
                if (powermeter != null && powermeter.IsActivated)
                {
                    double power = powermeter.GetPower();
                    nSampingCount++;
                    dbPeakPower = Math.Max(dbPeakPower, power);
                    // Incremental mean: with samples 2 and then 4, the average is 2 after the
                    // first tick and 2 + (4 - 2) / 2 = 3 after the second.
                    dbAveragePower += (power - dbAveragePower) / nSampingCount;
                    // X is the running sample number, so the chart's x-axis counts ticks rather
                    // than time.
                    PowerMeterChart.Points.Add(new System.Windows.Point(nSampingCount, power));
                }
            }
            catch (Exception ex)
            {
                // A read that keeps failing shows a message box on every tick for as long as the
                // timer runs.
                MessageBox.Show(ex.Message);
            }
        }

        public void ComboBoxIndexChanged(int SelectedIndex)
        {
            // Index 0, 1 and 2 pick percent, volts and watts, matching the cases in
            // SlinderValueChanged and ControlValueChanged.
            List<string> UnitList = new List<string>() { " % ", " V ", " W " };
            try
            {
                // The slider is reset so that a position from the previous unit is not read in the
                // new unit.
                nSliderValue = 0;
                // An index of 3 or more leaves the unit text unchanged; a negative index throws
                // and is caught below.
                if (SelectedIndex < UnitList.Count)
                    strControlUnit = UnitList[SelectedIndex];
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Derives every unit from the current slider position and then copies the one for the
        /// selected unit into dbControlValue.
        /// </summary>
        public void SlinderValueChanged(int ComboBoxSelectedIndex)
        {
            double value = Convert.ToDouble(nSliderValue);
            // With the slider at nSliderMax = 10000 this gives 100 %; at 5000 it gives 50 %.
            dbPercent = value * 0.01;
            dbVoltage = value * 0.1;
            dbWatt = value * 1.0;

            switch (ComboBoxSelectedIndex)
            {
                case 0:
                    dbControlValue = dbPercent;
                    break;
                case 1:
                    dbControlValue = dbVoltage;
                    break;
                case 2:
                    double dbWattRatio = 1;
                    // Full-scale watts is the CalibratedPower cell of the second-to-last table
                    // row. The table must exist and have at least two rows, or this throws out of
                    // the method.
                    dbWattRatio = (double)CalibrationDataTable.Rows[CalibrationDataTable.Rows.Count - 2][(int)eColumnIndex.CalibratedPower];
                    dbWattRatio = dbWattRatio / nSliderMax;
                    // Example: a full-scale value of 900 with nSliderMax 10000 gives a ratio of
                    // 0.09, so slider 5000 gives 450 W.
                    dbControlValue = dbWatt * dbWattRatio;
                    break;
            }
        }

        /// <summary>
        /// The reverse of SlinderValueChanged: it checks a typed value against the range of its
        /// unit and moves the slider to match. An out-of-range value resets both the slider and the
        /// value to 0.
        /// </summary>
        public void ControlValueChanged(int ComboBoxSelectedIndex)
        {
            switch (ComboBoxSelectedIndex)
            {
                case 0:
                    // A valid percent moves the slider 100 steps per percent, so 42.5 % becomes
                    // 4250.
                    if (dbControlValue < 0 || dbControlValue > 100)
                    {
                        nSliderValue = 0;
                        dbControlValue = 0;
                        MessageBox.Show("범위를 벗어났습니다. 0 ~ 100 %");
                    }
                    else
                        nSliderValue = Convert.ToInt32(dbControlValue * 100);
                    break;

                case 1:
                    // A valid voltage moves the slider 10 steps per volt, so 3.3 V becomes 33.
                    if (dbControlValue < 0 || dbControlValue > 10)
                    {
                        nSliderValue = 0;
                        dbControlValue = 0;
                        MessageBox.Show("범위를 벗어났습니다. 0 ~ 10 V");
                    }
                    else
                        nSliderValue = Convert.ToInt32(dbControlValue * 10);
                    break;

                case 2:

                    double dbWattRatio = 1;
                    // The same second-to-last CalibratedPower cell as in SlinderValueChanged
                    // serves as the upper limit in watts.
                    dbWattRatio = (double)CalibrationDataTable.Rows[CalibrationDataTable.Rows.Count - 2][(int)eColumnIndex.CalibratedPower];

                    // Example: with a limit of 900, 450 W sets the slider to 10000 * 450 / 900 =
                    // 5000, while 950 W is rejected.
                    if (dbWattRatio < dbControlValue)
                    {
                        nSliderValue = 0;
                        dbControlValue = 0;
                        MessageBox.Show(string.Format("범위를 벗어났습니다. 0 ~ {0}V", dbWattRatio));
                    }
                    else
                        nSliderValue = Convert.ToInt32((nSliderMax * dbControlValue) / dbWattRatio);

                    // This recomputes dbControlValue from the new slider position, so the value
                    // shown is the watts that the slider step gives.
                    dbWattRatio = (double)CalibrationDataTable.Rows[CalibrationDataTable.Rows.Count - 2][(int)eColumnIndex.CalibratedPower];
                    dbWattRatio = dbWattRatio / nSliderMax;
                    // Convert.ToInt32 rounds to the nearest step, so with a limit of 900 an entry
                    // of 0.05 W gives slider 1 and is shown as 0.09 W.
                    dbControlValue = nSliderValue * dbWattRatio;
                    break;
            }
        }

        private void SelecteBeamType(object obj)
        {
            // Center Beam Type
            if (radioBeamTypeCenterChecked)
            {

            }

            // Ring Beam Type
            else if (radioBeamTypeRingChecked)
            {

            }
        }

        private void PowerReading(object obj)
        {

            // Both limits are checked before anything reaches the scanner; a value out of range
            // shows a message and fires nothing.
            try
            {
                // 기타 체크
                if (nSamplingPeriod < 100 || nSamplingPeriod > 1000)
                {
                    MessageBox.Show("Check the Sampling period (100~1000).");
                    return;
                }
                if (nPowerReadingTime < 10000 || nPowerReadingTime > 60000)
                {
                    MessageBox.Show("Check the Power Reading Time (10000~60000).");
                    return;
                }

                // These are passed to SetLaserTiming and SetStandby inside LaserOn.
                uint laserPeriod = 1;
                uint laser1PulseWidth = 1000;

                // nPowerReadingTime is passed unchanged as laserOnTime.
                LaserOn(nPowerReadingTime, laserPeriod, laser1PulseWidth);
            }
            catch
            {

            }
        }

        private void StopEmission(object obj)
        {

            try
            {
                if (m_Scanner.IsSimul)
                {
                    Log.I("Scanner Stop. Simualation mode.", nameof(StopEmission));
                }
                else
                {
                    if (m_Scanner.IsActivated)
                    {
                        // Execution stops first; SetStandby(10, 0) then replaces the standby
                        // timing that LaserOn set from the period and pulse width.
                        m_Scanner.StopExecution();
                        m_Scanner.SetStandby(10, 0);
                    }
                    else
                        Log.I("Scanner is not activated. Already Stopped.", nameof(StopEmission));
                }

                if (powermeter.IsActivated)
                {
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void ChartApply(object obj)
        {
            try
            {
                // Both collections are cleared so that each apply redraws the whole table rather
                // than adding to earlier points.
                var desiredPoints = Series[0].Values as ObservableCollection<LiveChartsCore.Defaults.ObservablePoint>;
                var calibratedPoints = Series[1].Values as ObservableCollection<LiveChartsCore.Defaults.ObservablePoint>;
                desiredPoints.Clear();
                calibratedPoints.Clear();

                foreach (DataRow dr in CalibrationDataTable.Rows)
                {
                    // Each row gives one point per curve: X from the Index column, and Y from
                    // DesiredPower or CalibratedPower.
                    var PowerPoint = new LiveChartsCore.Defaults.ObservablePoint() { X = Convert.ToDouble(dr[0]), Y = Convert.ToDouble(dr[1]) };
                    var CalibrationpPoint = new LiveChartsCore.Defaults.ObservablePoint() { X = Convert.ToDouble(dr[0]), Y = Convert.ToDouble(dr[2]) };
                    desiredPoints.Add(PowerPoint);
                    calibratedPoints.Add(CalibrationpPoint);
                }

                // LaserPowerCalParam numbers the beams Center=1, Ring=2.
                uint beamMode = (uint)((radioBeamTypeCenterChecked) ? 1 : 2);
                (Status.AuroraEnv.SettingEntry[CommonSettingIds.LaserPowerCalParam] as Settings.LaserPowerCalParam)?.SaveTable(CalibrationDataTable, beamMode);
            }
            catch
            {

            }

        }

        private void ChartAutoSet(object obj)
        {

        }

        private void InitializeTable(object obj)
        {
            try
            {
                // 사용자 입력 검사
                if (nInterval < 1 || nInterval > 100)
                {
                    MessageBox.Show("Check Range of Interval parameter.(1~100)");
                    return;
                }
                if (nMaximumPower < 1)
                {
                    MessageBox.Show("Check Range of MaximumPower parameter.(MaximumPower>0)");
                    return;
                }
                // The columns are typed double, which the (double) casts in SlinderValueChanged
                // and ControlValueChanged rely on.
                DataTable dtTemp = new DataTable();
                dtTemp.Columns.Add(new DataColumn("Index", typeof(double)));
                dtTemp.Columns.Add(new DataColumn("DesiredPower", typeof(double)));
                dtTemp.Columns.Add(new DataColumn("CalibratedPower", typeof(double)));

                DataRow InitRow;

                double dCurrent = 0;
                // Adds rows from 0 in steps of nInterval while below 100. With interval 30 and
                // maximum 200 the rows are 0→0, 30→60, 60→120 and 90→180.
                while (dCurrent < 100)
                {
                    double dbPower = nMaximumPower * dCurrent / 100;
                    InitRow = dtTemp.NewRow();
                    // Each row's calibrated value starts 0.1 above its desired value.
                    InitRow.ItemArray = new object[] { dCurrent, dbPower, dbPower + 0.1 };
                    dtTemp.Rows.Add(InitRow);
                    dCurrent = dCurrent + nInterval;
                }


                // The closing row uses the first index at or above 100 and puts the maximum power
                // in both columns. With interval 30 it is 120→200, so the last index can go past
                // 100.
                InitRow = dtTemp.NewRow();
                InitRow.ItemArray = new object[] { dCurrent, nMaximumPower, nMaximumPower };
                dtTemp.Rows.Add(InitRow);

                // The table is replaced as a whole so that bindings get a change notification; the
                // chart only follows after ChartApply.
                CalibrationDataTable = dtTemp;

            }
            catch
            {

            }
        }

        /// <summary>
        /// Writes dbPercent, which only SlinderValueChanged sets, so the power sent matches the
        /// last computed slider position.
        /// </summary>
        public void SetLaserPower()
        {
            if (m_Scanner.IsSimul)
            {
                Log.I("Scanner Set Powor. Simualation mode.", nameof(SetLaserPower));
                return;
            }
            if (m_Scanner.IsActivated)
            {
                m_Scanner.WriteDA(m_beamMode, (float)dbPercent, eFunctionType.Analog_Theta);
            }
            else
                Log.I("Scanner is not activated. Try Scanner Initialze agian.", nameof(SetLaserPower));
            return;
        }

        /// <summary>
        /// Sets the power, then builds and runs a point list that keeps the laser on for
        /// laserOnTime.
        /// </summary>
        private void LaserOn(double laserOnTime, uint laserPeriod, uint laser1PulseWidth)
        {
            // The busy check comes before any output is written, so a running list is left
            // undisturbed.
            if (m_Scanner.GetBusyStatus())
            {
                MessageBox.Show("Scanner is busy.");
                return;
            }

            // The power is written before the list runs. In simulation mode SetLaserPower only
            // logs, and the list calls below still run.
            SetLaserPower();

            // The timing, standby and laser-on commands sit between SetStartList and SetEndList
            // for POINT_LIST, which ExecuteList then runs.
            m_Scanner.SetStartList(eListNo.POINT_LIST);
            m_Scanner.SetLaserTiming(laserPeriod, laser1PulseWidth, laser1PulseWidth);
            m_Scanner.SetStandby(laserPeriod, laser1PulseWidth);
            m_Scanner.LaserOnList(laserOnTime);
            m_Scanner.SetEndList();
            m_Scanner.ExecuteList(eListNo.POINT_LIST);

            return;
        }
    }
}
