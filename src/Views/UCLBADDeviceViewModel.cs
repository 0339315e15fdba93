/*
 * Reads results from one LBAD device and the LBAD-related points of an IO board, and shows them in
 * a WPF view. The constructor looks up both devices and wires the commands. While the view is
 * visible, a 200 ms DispatcherTimer copies the device's result list into lsLBAD_Result and the
 * bound LBAD_ReceivedList, and refreshes the DI/DO status rows. Both lists are filled in the same
 * order, so a grid row index selects the matching struct for UpdateLBADResultDetailData. SetBit
 * toggles the selected output after a Yes/No prompt.
 */
using Aurora;
using Aurora.Api;
using Aurora.Api.Manager;
using Aurora.Api.Services;
using Aurora.View;
using AuroraIO;
using AuroraLBAD;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Threading;

using System.Windows;

namespace WeldingCommon.Views
{
    /// <summary>
    /// One row of the digital input grid. InitializeView sets Address and ID once, and they raise
    /// no notification; only Description and DIStatus go through SetProperty.
    /// </summary>
    public class LBADDIValue : NotifyPropertyChangedBase
    {
        public string Address { get; set; }
        public string ID { get; set; }
        private string _description;

        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }
        private bool _dIStatus = false;

        /// <summary>
        /// UpdateIOViewMonitoring rewrites this on every tick, and the bound indicator follows it
        /// through SetProperty.
        /// </summary>
        public bool DIStatus
        {
            get { return _dIStatus; }
            set { SetProperty(ref _dIStatus, value); }
        }

    }
    /// <summary>
    /// Output counterpart of LBADDIValue. Its Address is the index into the DO array read each tick
    /// and also the bit number that SetBit writes.
    /// </summary>
    public class LBADDOValue : NotifyPropertyChangedBase
    {
        public string Address { get; set; }
        public string ID { get; set; }
        private string _description;

        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }
        private bool _dOStatus = false;

        public bool DOStatus
        {
            get { return _dOStatus; }
            set { SetProperty(ref _dOStatus, value); }
        }

    }

    public partial class UCLBADDeviceViewModel : NotifyPropertyChangedBase
    {
        #region Definition

        private readonly IDeviceManager _deviceManger;
        private Logger Log = new Logger("LBAD");
        /// <summary>
        /// Fixed-layout result record with Pack = 1, so the fields sit back to back with no
        /// padding. With the default ANSI marshalling it takes 4 + 2 + 50 + 50 + 2 + 2 + 4·4·8 +
        /// 5·8 = 278 bytes. The field order and the SizeConst values together fix that layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct stLBAD_Result
        {
            public int nBodySize;
            public short nCmd;
            /// <summary>
            /// ByValTStr counts the terminating null within SizeConst, so at most 49 characters of
            /// each ID are carried.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
            public string LotID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
            public string CellID;
            public short nRecipeID;
            public short nResultFlag;
            /// <summary>
            /// Each statistics array holds one value per channel: indices 0 to 3 are channels 1 to
            /// 4, as read by UpdateLBADResultDetailData.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 4)]
            public double[] arrAverage;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 4)]
            public double[] arrMin;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 4)]
            public double[] arrMax;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 4)]
            public double[] arrStdev;
            public double dRateDifference;
            public double dCenterX;
            public double dCenterY;
            public double dCircularity;
            public double dOuterDiameter;

        };

        /// <summary>
        /// Grid row built from a stLBAD_Result. The result flag is already turned into display text
        /// and the per-channel arrays are dropped. The properties raise no notifications, so
        /// UpdateLBADResult replaces rows rather than editing them.
        /// </summary>
        public class LBAD_Result_List : NotifyPropertyChangedBase
        {
            public short nRecipeID { get; set; }
            public string LotID { get; set; }
            public string CellID { get; set; }
            public string nResultFlag { get; set; }
            public double dRateDifference { get; set; }       
            public double dCenterX { get; set; }              
            public double dCenterY { get; set; }              
            public double dCircularity { get; set; }        
            public double dOuterDiameter { get; set; }

        }
        #endregion
        #region Property

        private readonly LBAD _LBAD;
        private readonly IODevice _IO;
        private readonly LBADConfig _config;

        /// <summary>
        /// RecipeNo, ModelNo, strLotID and strCellID are the editable values that SendData passes
        /// to the device.
        /// </summary>
        private int _RecipeNo;
        public int RecipeNo
        {
            get => _RecipeNo;
            set => SetProperty(ref _RecipeNo, value);
        }

        private int _ModelNo;
        public int ModelNo
        {
            get => _ModelNo;
            set => SetProperty(ref _ModelNo, value);
        }

        private string _strLotID;
        public string strLotID
        {
            get => _strLotID;
            set => SetProperty(ref _strLotID, value);
        }

        private string _strCellID;
        public string strCellID
        {
            get => _strCellID;
            set => SetProperty(ref _strCellID, value);
        }

        /// <summary>
        /// UpdateLBADResultDetailData overwrites these detail properties together, either from one
        /// stored result or by resetting them all to 0 and empty strings.
        /// </summary>
        private int _LBAD_RecipeNo;
        public int LBAD_RecipeNo
        {
            get => _LBAD_RecipeNo;
            set => SetProperty(ref _LBAD_RecipeNo, value);
        }

        private string _strLBAD_LotID;
        public string strLBAD_LotID
        {
            get => _strLBAD_LotID;
            set => SetProperty(ref _strLBAD_LotID, value);
        }

        private string _strLBAD_CellID;
        public string strLBAD_CellID
        {
            get => _strLBAD_CellID;
            set => SetProperty(ref _strLBAD_CellID, value);
        }

        private string _strResult;
        public string strResult
        {
            get => _strResult;
            set => SetProperty(ref _strResult, value);
        }

        private double _dRateDifference;
        public double dRateDifference
        {
            get => _dRateDifference;
            set => SetProperty(ref _dRateDifference, value);
        }

        private double _dCenterX;
        public double dCenterX
        {
            get => _dCenterX;
            set => SetProperty(ref _dCenterX, value);
        }

        private double _dCenterY;
        public double dCenterY
        {
            get => _dCenterY;
            set => SetProperty(ref _dCenterY, value);
        }

        private double _dCircularity;
        public double dCircularity
        {
            get => _dCircularity;
            set => SetProperty(ref _dCircularity, value);
        }

        private double _dOuterDiameter;
        public double dOuterDiameter
        {
            get => _dOuterDiameter;
            set => SetProperty(ref _dOuterDiameter, value);
        }

        /// <summary>
        /// dAvrChN, dMinChN, dMaxChN and dStdevChN show element N-1 of the matching struct array.
        /// </summary>
        private double _dAvrCh1;
        public double dAvrCh1
        {
            get => _dAvrCh1;
            set => SetProperty(ref _dAvrCh1, value);
        }

        private double _dAvrCh2;
        public double dAvrCh2
        {
            get => _dAvrCh2;
            set => SetProperty(ref _dAvrCh2, value);
        }

        private double _dAvrCh3;
        public double dAvrCh3
        {
            get => _dAvrCh3;
            set => SetProperty(ref _dAvrCh3, value);
        }

        private double _dAvrCh4;
        public double dAvrCh4
        {
            get => _dAvrCh4;
            set => SetProperty(ref _dAvrCh4, value);
        }

        private double _dMinCh1;
        public double dMinCh1
        {
            get => _dMinCh1;
            set => SetProperty(ref _dMinCh1, value);
        }

        private double _dMinCh2;
        public double dMinCh2
        {
            get => _dMinCh2;
            set => SetProperty(ref _dMinCh2, value);
        }

        private double _dMinCh3;
        public double dMinCh3
        {
            get => _dMinCh3;
            set => SetProperty(ref _dMinCh3, value);
        }

        private double _dMinCh4;
        public double dMinCh4
        {
            get => _dMinCh4;
            set => SetProperty(ref _dMinCh4, value);
        }

        private double _dMaxCh1;
        public double dMaxCh1
        {
            get => _dMaxCh1;
            set => SetProperty(ref _dMaxCh1, value);
        }

        private double _dMaxCh2;
        public double dMaxCh2
        {
            get => _dMaxCh2;
            set => SetProperty(ref _dMaxCh2, value);
        }

        private double _dMaxCh3;
        public double dMaxCh3
        {
            get => _dMaxCh3;
            set => SetProperty(ref _dMaxCh3, value);
        }

        private double _dMaxCh4;
        public double dMaxCh4
        {
            get => _dMaxCh4;
            set => SetProperty(ref _dMaxCh4, value);
        }

        private double _dStdevCh1;
        public double dStdevCh1
        {
            get => _dStdevCh1;
            set => SetProperty(ref _dStdevCh1, value);
        }

        private double _dStdevCh2;
        public double dStdevCh2
        {
            get => _dStdevCh2;
            set => SetProperty(ref _dStdevCh2, value);
        }

        private double _dStdevCh3;
        public double dStdevCh3
        {
            get => _dStdevCh3;
            set => SetProperty(ref _dStdevCh3, value);
        }

        private double _dStdevCh4;
        public double dStdevCh4
        {
            get => _dStdevCh4;
            set => SetProperty(ref _dStdevCh4, value);
        }

        /// <summary>
        /// Decoded structs in the same order as LBAD_ReceivedList. They keep the per-channel arrays
        /// that the grid rows drop, and UpdateLBADResultDetailData indexes them with the grid's
        /// selected index.
        /// </summary>
        private List<stLBAD_Result> lsLBAD_Result;

        /// <summary>
        /// UpdateLBADResult clears and refills this instance, so the grid stays bound to the same
        /// collection.
        /// </summary>
        private ObservableCollection<LBAD_Result_List> _LBAD_ReceivedList = new ObservableCollection<LBAD_Result_List>();
        public ObservableCollection<LBAD_Result_List> LBAD_ReceivedList
        {
            get => _LBAD_ReceivedList;
            set => SetProperty(ref _LBAD_ReceivedList, value);
        }

        private ObservableCollection<LBADDIValue> _LBADDigitalInputsView = new ObservableCollection<LBADDIValue>();
        public ObservableCollection<LBADDIValue> LBADDigitalInputsView
        {
            get => _LBADDigitalInputsView;
            set => SetProperty(ref _LBADDigitalInputsView, value);
        }
        private ObservableCollection<LBADDOValue> _LBADDigitalOutputsView = new ObservableCollection<LBADDOValue>();
        public ObservableCollection<LBADDOValue> LBADDigitalOutputsView
        {
            get => _LBADDigitalOutputsView;
            set => SetProperty(ref _LBADDigitalOutputsView, value);
        }

        /// <summary>
        /// Bound to the output grid's selection; SetBit reads it to choose the row to toggle.
        /// </summary>
        private int _SelectedDOutputIndex;
        public int SelectedDOutputIndex
        {
            get => _SelectedDOutputIndex;
            set => SetProperty(ref _SelectedDOutputIndex, value);
        }

        /// <summary>
        /// A DispatcherTimer ticks on the dispatcher thread that created it, so OnMonitoring can
        /// change the bound collections directly.
        /// </summary>
        private readonly DispatcherTimer _CurrentStatusUpdateTimer;
        #endregion
        #region Command
        public ICommand CMD_Connect { get; }
        public ICommand CMD_DisConnect { get; }
        public ICommand CMD_SendData { get; }

        public ICommand CMD_TestAdd { get; }

        public ICommand CMD_VisibleChanged { get; }
        public ICommand CMD_TestClear { get; }

        public ICommand CMD_TestStreamPub { get; }
        public ICommand CMD_TestStreamSub { get; }

        #endregion
        /// <summary>
        /// The LBAD paths check _LBAD for null or simulation before use. VisibleChanged,
        /// UpdateIOViewMonitoring and SetBit dereference _IO directly and need it resolved. The
        /// timer is only configured here; VisibleChanged(true) starts it.
        /// </summary>
        public UCLBADDeviceViewModel(IAuroraEnvironment aurora , string lbadDeviceId , string ioDeviceId)
        {
            _deviceManger = aurora.DeviceManager;
            _LBAD = _deviceManger[lbadDeviceId] as LBAD;
            _IO = _deviceManger[ioDeviceId] as IODevice;

            CMD_Connect = new DelegateCommand(Connect);
            CMD_DisConnect = new DelegateCommand(DisConnect);
            CMD_SendData = new DelegateCommand(SendData);
            CMD_TestAdd = new DelegateCommand(TestAdd);
            CMD_VisibleChanged = new DelegateCommand(VisibleChanged);
            CMD_TestClear = new DelegateCommand(TestClear);

            CMD_TestStreamPub = new DelegateCommand(TestStreamPublish);
            CMD_TestStreamSub = new DelegateCommand(TestStreamSubscribe);
            // create timer
            _CurrentStatusUpdateTimer = new DispatcherTimer();
            _CurrentStatusUpdateTimer.Tick += OnMonitoring;
            _CurrentStatusUpdateTimer.Interval = TimeSpan.FromMilliseconds(200);

            // Defaults that SendData uses until the view binds other values.
            RecipeNo = 1; 
            ModelNo = 4680;
            strLotID = "TEST_LOT_01";
            strCellID = "TEST_CELL_01";
            lsLBAD_Result = new List<stLBAD_Result>();
        }

        /// <summary>
        /// Publishes the number 1234 on topic TOPIC1 through a new StreamPub, and logs an error
        /// when Publish returns false.
        /// </summary>
        private void TestStreamPublish(object obj)
        {
            object data = 1234;
            string topic = "TOPIC1";
            StreamPub publisher = new StreamPub("PubSubTest");
            if (!publisher.Publish(data, topic))
            {
                Log.E($"Publish Error : " + topic, nameof(TestStreamPublish));
            }
            
        }
        /// <summary>
        /// Registers a JSON parser that decodes the LBADResult topic into LBAD_Result_List, then
        /// sets OnSubscribeLBADResult as the listener.
        /// </summary>
        private void TestStreamSubscribe(object obj)
        {
            string topicName = "LBADResult";
            var subscriber = new StreamSub("LBADSubTest", "#");

            subscriber.AddParser(topicName, new StreamJsonParser<LBAD_Result_List>());
            subscriber.SetListener(OnSubscribeLBADResult);

        }

        /// <summary>
        /// Each call adds one row. That changes the row count, so the next UpdateLBADResult tick
        /// rebuilds the list from the device.
        /// </summary>
        private void OnSubscribeLBADResult(string from, string topic, dynamic data)
        {
            LBAD_Result_List LBADResult = new LBAD_Result_List();
            LBAD_ReceivedList.Add(LBADResult);
        }

        /// <summary>
        /// The command parameter must be a boxed bool, or the cast throws. Showing the view starts
        /// polling and fills both IO lists; hiding it stops the timer and empties them. Because the
        /// timer ticks on this same thread, the first tick cannot run before InitializeView has
        /// finished.
        /// </summary>
        private void VisibleChanged(object o)
        {
            bool bVisible = (bool)o;

            if (bVisible)
            {
                _CurrentStatusUpdateTimer?.Start();
                InitializeView(_IO._iOUnit.ListDI, InfoIO.IoType.DI);
                InitializeView(_IO._iOUnit.ListDO, InfoIO.IoType.DO);

            }
            else
            {
                _CurrentStatusUpdateTimer?.Stop();
                LBADDigitalInputsView.Clear();
                LBADDigitalOutputsView.Clear();
            }
        }

        /// <summary>
        /// Runs every 200 ms while the view is visible: results first, then IO statuses, each
        /// independent of the other.
        /// </summary>
        private void OnMonitoring(object sender, EventArgs e)
        {
            UpdateLBADResult();
            UpdateIOViewMonitoring();
        }
        /// <summary>
        /// Does nothing when the IO device is not activated. Each row's Address string is converted
        /// to an int and used as the array index; for example, Address "5" reads bDIArray[5]. A
        /// non-numeric or out-of-range address throws, the catch logs it, and the rows after it
        /// keep their old status until a later tick.
        /// </summary>
        private void UpdateIOViewMonitoring()
        {
            if (!_IO.IsActivated)
                return;

            try
            {

                bool[] bDIArray = new bool[_IO._iOUnit.GetDICount()];
                _IO._iOUnit.GetDiArray(ref bDIArray);

                bool[] bDOArray = new bool[_IO._iOUnit.GetDOCount()];
                _IO._iOUnit.GetDoArray(ref bDOArray);

                foreach (var item in LBADDigitalInputsView)
                {
                    item.DIStatus = Convert.ToBoolean(bDIArray[Convert.ToInt32(item.Address)]);
                }
                foreach (var item in LBADDigitalOutputsView)
                {
                    item.DOStatus = Convert.ToBoolean(bDOArray[Convert.ToInt32(item.Address)]);
                }

            }
            catch (Exception ex)
            {
                Log.E($"{ex.Message}"
                    , nameof(UpdateIOViewMonitoring));
            }
        }

        /// <summary>
        /// Does nothing in simulation or when there is no LBAD. The lists are rebuilt only when the
        /// device's result count differs from the row count. For example, 3 rows against 4 results
        /// clears both lists and builds 4 rows, while equal counts leave the rows as they are.
        /// </summary>
        private void UpdateLBADResult()
        {
            if (_LBAD?.IsSimul == true)
                return;

            if (_LBAD != null)
            {
                _LBAD.GetResultDataList(out List<LBAD_PILOT.stReceiveData> receiveDataList);

                if (LBAD_ReceivedList.Count != receiveDataList.Count)
                {
                    LBAD_ReceivedList.Clear();
                    lsLBAD_Result.Clear();

                    // ConvertStructResultData turns each received record into a stLBAD_Result.
                    // Both loops keep the device's order, which is what ties a grid index to the
                    // same entry in lsLBAD_Result.
                    foreach (var v in receiveDataList)
                    {
                        lsLBAD_Result.Add(ConvertStructResultData(v));
                    }

                    foreach (var s in lsLBAD_Result)
                    {
                        LBAD_Result_List LBAD_Results = new LBAD_Result_List();

                        LBAD_Results.nRecipeID = s.nRecipeID;
                        LBAD_Results.LotID = s.LotID;
                        LBAD_Results.CellID = s.CellID;

                        // Flag codes 0 to 4 map to fixed labels, and any other value shows as NG;
                        // for example, 7 becomes "NG". UpdateLBADResultDetailData uses the same
                        // table, so a change must be made in both places.
                        switch (s.nResultFlag)
                        {
                            case 0:
                                LBAD_Results.nResultFlag = "OK";
                                break;
                            case 1:
                                LBAD_Results.nResultFlag = "WANNING";
                                break;
                            case 2:
                                LBAD_Results.nResultFlag = "NA";
                                break;
                            case 3:
                                LBAD_Results.nResultFlag = "NG";
                                break;
                            case 4:
                                LBAD_Results.nResultFlag = "ERROR";
                                break;
                            default:
                                LBAD_Results.nResultFlag = "NG";
                                break;
                        }
                        LBAD_Results.dRateDifference = s.dRateDifference;
                        LBAD_Results.dCenterX = s.dCenterX;
                        LBAD_Results.dCenterY = s.dCenterY;
                        LBAD_Results.dCircularity = s.dCircularity;
                        LBAD_Results.dOuterDiameter = s.dOuterDiameter;

                        LBAD_ReceivedList.Add(LBAD_Results);
                    }
                }
            }
        }

        /// <summary>
        /// The view calls this with the grid's SelectedIndex. An index of -1 (no selection), or any
        /// index at or above lsLBAD_Result.Count, resets every detail property. The index is
        /// checked against lsLBAD_Result rather than the grid, and the two agree only while both
        /// lists hold the same entries.
        /// </summary>
        public void UpdateLBADResultDetailData(int listindex)
        {
            if ((listindex < 0) || (listindex >= lsLBAD_Result.Count))
            {
                LBAD_RecipeNo = 0;
                strLBAD_LotID = "";
                strLBAD_CellID = "";
                strResult = "";

                dRateDifference = 0;
                dCenterX = 0;
                dCenterY = 0;
                dCircularity = 0;
                dOuterDiameter = 0;

                dAvrCh1 = 0;
                dMinCh1 = 0;
                dMaxCh1 = 0;
                dStdevCh1 = 0;
                dAvrCh2 = 0;
                dMinCh2 = 0;
                dMaxCh2 = 0;
                dStdevCh2 = 0;
                dAvrCh3 = 0;
                dMinCh3 = 0;
                dMaxCh3 = 0;
                dStdevCh3 = 0;
                dAvrCh4 = 0;
                dMinCh4 = 0;
                dMaxCh4 = 0;
                dStdevCh4 = 0;
            }
            else
            {

                // Indices 0 to 3 are read from every statistics array, so each array must have at
                // least four elements.
                stLBAD_Result stLBAD_ResultData = lsLBAD_Result[listindex];

                LBAD_RecipeNo = stLBAD_ResultData.nRecipeID;
                strLBAD_LotID = stLBAD_ResultData.LotID;
                strLBAD_CellID = stLBAD_ResultData.CellID;

                switch (stLBAD_ResultData.nResultFlag)
                {
                    case 0:
                        strResult = "OK";
                        break;
                    case 1:
                        strResult = "WANNING";
                        break;
                    case 2:
                        strResult = "NA";
                        break;
                    case 3:
                        strResult = "NG";
                        break;
                    case 4:
                        strResult = "ERROR";
                        break;
                    default:
                        strResult = "NG";
                        break;
                }

                dRateDifference = stLBAD_ResultData.dRateDifference;
                dCenterX = stLBAD_ResultData.dCenterX;
                dCenterY = stLBAD_ResultData.dCenterY;
                dCircularity = stLBAD_ResultData.dCircularity;
                dOuterDiameter = stLBAD_ResultData.dOuterDiameter;

                dAvrCh1 = stLBAD_ResultData.arrAverage[0];
                dMinCh1 = stLBAD_ResultData.arrMin[0];
                dMaxCh1 = stLBAD_ResultData.arrMax[0];
                dStdevCh1 = stLBAD_ResultData.arrStdev[0];

                dAvrCh2 = stLBAD_ResultData.arrAverage[1];
                dMinCh2 = stLBAD_ResultData.arrMin[1];
                dMaxCh2 = stLBAD_ResultData.arrMax[1];
                dStdevCh2 = stLBAD_ResultData.arrStdev[1];

                dAvrCh3 = stLBAD_ResultData.arrAverage[2];
                dMinCh3 = stLBAD_ResultData.arrMin[2];
                dMaxCh3 = stLBAD_ResultData.arrMax[2];
                dStdevCh3 = stLBAD_ResultData.arrStdev[2];

                dAvrCh4 = stLBAD_ResultData.arrAverage[3];
                dMinCh4 = stLBAD_ResultData.arrMin[3];
                dMaxCh4 = stLBAD_ResultData.arrMax[3];
                dStdevCh4 = stLBAD_ResultData.arrStdev[3];
            }
        }

        /// <summary>
        /// Opens the device with its own Config and reports the GetConnected result in a message
        /// dialog. In simulation, or with no LBAD, it returns without showing a dialog.
        /// </summary>
        private void Connect(object obj)
        {
            if (_LBAD?.IsSimul == true)
                return;

            if (_LBAD != null)
            {
                _LBAD.Open(_LBAD.Config);

                if (_LBAD.GetConnected() == true)
                {
                    MessageUtil.CreateAndShowMessageDialog("Success", "LBAD is Connected.");
                }
                else
                {
                    MessageUtil.CreateAndShowMessageDialog("Fail", "LBAD is not Connected.");
                }

            }
        }
        private void DisConnect(object obj)
        {
            if (_LBAD?.IsSimul == true)
                return;

            if (_LBAD != null)
            {
                _LBAD.DisConnect();
            }
        }
        /// <summary>
        /// Sends the editable lot, cell, recipe and model values, which start as the constructor's
        /// test defaults.
        /// </summary>
        private void SendData(object obj)
        {
            if (_LBAD?.IsSimul == true)
                return;

            if (_LBAD != null)
            {
                _LBAD.SendInfoData(strLotID, strCellID, RecipeNo, ModelNo);
            }
        }

        /// <summary>
        /// Empties the device's result list, when there is an LBAD, and the grid. A later tick
        /// rebuilds the grid once the device reports a count other than zero.
        /// </summary>
        private void TestClear(object obj)
        {
            _LBAD?.ClearResultDataList();

            LBAD_ReceivedList.Clear();
        }

        /// <summary>
        /// Copies each IO point whose ID contains "LBAD" (ordinal, case-sensitive) into the DI or
        /// DO row list chosen by type; other types add nothing. An exception, such as one from a
        /// null ID, is logged and stops the copy, leaving the rows added so far.
        /// </summary>
        private void InitializeView(List<InfoIO> listIO, InfoIO.IoType type)
        {
            try
            {
                foreach (InfoIO item in listIO)
                {
                    if (item.ID.Contains("LBAD"))
                    {
                        switch (type)
                        {
                            case InfoIO.IoType.DI:
                                LBADDIValue diValue = new LBADDIValue()
                                {
                                    Address = item.Address,
                                    Description = item.Description,
                                    ID = item.ID
                                };
                                LBADDigitalInputsView.Add(diValue);
                                break;
                            case InfoIO.IoType.DO:
                                LBADDOValue doValue = new LBADDOValue()
                                {
                                    Address = item.Address,
                                    Description = item.Description,
                                    ID = item.ID
                                };
                                LBADDigitalOutputsView.Add(doValue);
                                break;
                            default: break;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Log.E($"{ex.Message}"
                    , nameof(InitializeView));
            }
        }

        /// <summary>
        /// Called on a double-click in the view. Writes the opposite of the selected row's shown
        /// status (true becomes false and the reverse) after the user confirms. The shown status
        /// changes only on a later monitoring tick, from the read-back array. Write errors are only
        /// logged.
        /// </summary>
        public void SetBit()
        {
            if (SelectedDOutputIndex >= 0 && SelectedDOutputIndex < LBADDigitalOutputsView.Count)
            {
                // SelectedDOutputIndex comes from the binding and is range-checked above.
                bool bStatus = (LBADDigitalOutputsView[SelectedDOutputIndex].DOStatus ? false : true);
                string strBit = LBADDigitalOutputsView[SelectedDOutputIndex].Address;
                string strName = LBADDigitalOutputsView[SelectedDOutputIndex].Description;

                MessageDialog.Result result = MessageDialog.Show(Application.Current.MainWindow, "IO Board Interface",
                        $"Do you want to change DO of {strName}?", MessageDialog.Type.YesNo);
                if (result == MessageDialog.Result.No) { return; }

                try {
                    _IO._iOUnit.WriteDoBit(Convert.ToInt32(strBit), bStatus);
                }
                catch (Exception ex)
                {
                   Log.E($"{ex.Message}"
                    , nameof(SetBit));
                }
            }
            else
            {
                // Reached for any index outside 0..Count-1, which includes every index when the
                // output list is empty.
                Log.E($"{string.Format("DigitalOutputsView is null")}"
                     , nameof(SetBit));
            }
        }
    }
}
