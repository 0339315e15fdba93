/*
 * Drives a PLC link and a sequence that watches it. PLCController picks the network object from
 * the network type, loads the bit and word memory maps, and on activation starts a timer whose
 * MonitorPlcInterfaceMap echoes the PLC heartbeat and turns rising request bits into published
 * events. Its typed read and write wrappers turn the address enums into offsets in the MX_M device
 * for bits and the MX_D device for words, and the report-data methods move lists of values through
 * them. PLCMonitor builds a sequence that loops between activation, network and reconnect steps,
 * using the controller that Init finds under "PLC".
 */
namespace WeldingCommon.Devices
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Runtime.InteropServices.ComTypes;
    using System.Runtime.Remoting.Messaging;
    using System.Threading;
    using Aurora;
    using Aurora.Api;
    using AuroraDeviceCommon;
    using AuroraDeviceCommon.Utils;
    using AuroraMelsecNet;
    using AuroraMXComponent;
    using AuroraPLC;
    using AuroraPLC.Utils;
    using WeldingCommon.Data;
    using WeldingCommon.Alarm;
    using WeldingCommon.Utils;

    public abstract class PLCController : PLCBase
    {
        #region Local Value
        private static readonly Logger Log = new Logger("PLCController");
        /// <summary>
        /// Time of the last observed PLC heartbeat change, or of activation; LiveStatusUpdate
        /// measures both the 1 s echo delay and the 10 s disconnect window from it.
        /// </summary>
        private DateTime Livetimer;
        #endregion Local Value

        #region Local Function
        private IAuroraEnvironment _AuroraEnv;
        /// <summary>
        /// Fills the bit and word maps from the four paths with the parser that matches
        /// mmapFileType. errCode starts as PLC_ERR_MMAP_ADDRESS_INVALID and is handed to the parser
        /// by ref, so an unsupported file type leaves that value in place after the logged error.
        /// </summary>
        private void InitPLCAddress() 
        {
            ePLCErrCode errCode = ePLCErrCode.PLC_ERR_MMAP_ADDRESS_INVALID;

            switch(mmapFileType)
            {
                case PLCMMapFileType.MMAP_FILE_TYPE_CSV:
                    ParsePLCBitWordAddressFromCSV(
                        BitInputPath, BitOutputPath, WordInputPath, WordOutputPath, ref errCode);
                    break;
                case PLCMMapFileType.MMAP_FILE_TYPE_EXCEL:
                    ParsePLCBitWordAddressFromExcel(
                        BitInputPath, BitOutputPath, WordInputPath, WordOutputPath, ref errCode);
                    break;
                default:
                    Log.E($"No supported fileType: {mmapFileType}", nameof(InitPLCAddress));
                    break;
            }

            

            switch (errCode)
            {
                case ePLCErrCode.PLC_ERR_MMAP_FILE_NOT_FOUND:
                    break;
                case ePLCErrCode.PLC_ERR_MMAP_FILE_INVALID_FORMAT:
                        break;
                case ePLCErrCode.PLC_ERR_MMAP_ADDRESS_INVALID:
                        break;
                case ePLCErrCode.PLC_ERR_MMAP_ADDRESS_LIST_EMPTY:
                        break;
            }
        }

        #region PLC Monitor
        /// <summary>
        /// Calls MonitorPlcInterfaceMap on each tick once DoActivate starts it; the handler is
        /// attached in the constructor.
        /// </summary>
        public MicroTimer _monitorPlcInterfaceMap = new MicroTimer();
        /// <summary>
        /// Last PLC heartbeat value seen; it is also the value echoed to PC_LIVE_STATUS.
        /// </summary>
        private bool beforeLiveStatus = false;
        /// <summary>
        /// True between seeing a heartbeat change and echoing it; while true, the heartbeat is not
        /// read and the disconnect check does not run.
        /// </summary>
        private bool updateLiveWait = false;
        #endregion
        #endregion Local Function

        #region Constructor, Destructor, Initializer 
        /// <summary>
        /// Picks the network object from plcNetType, loads the memory maps and subscribes to
        /// activation events for this deviceId only. An exception anywhere in the try is logged and
        /// sets PLCNet to null, while an unsupported type is only logged. The timer handler is
        /// attached after the try, so it is wired even when setup throws.
        /// </summary>
        public PLCController(string deviceId, ePLCNetType plcNetType, bool isSimul, PLCMMapFileType fileType, IAuroraEnvironment aurora) : base(deviceId, isSimul)
        {
            _AuroraEnv = aurora;
            this.NetworkType = plcNetType;
            try
            {
                if (plcNetType == ePLCNetType.PLC_MELSEC_NET)
                {
                    this.PLCNet = new MelsecNet();
                }
                else if (plcNetType == ePLCNetType.PLC_MXCOMPONENT)
                {
                    this.PLCNet = new MXComponent();
                }
                else
                {
                    Log.E("Unsupported network type", ".ctor");
                }

                this.mmapFileType = fileType;
                this.LoadMemoryMapFromFiles();

                if (this.PLCNet == null)
                {
                    Log.E("PLC Network (MXComponent or MelsecNet) is not existed", ".ctor");
                }

                // Activated and deactivated events share one handler. Filtering on Param keeps
                // other devices' events out, and OnDeviceActiveChanged reads IsActivated to tell
                // the two kinds apart.
                aurora.EventObservable.AsObservable("AURORA_SYS_DEVICE_ACTIVATED")
                    .Merge(aurora.EventObservable.AsObservable("AURORA_SYS_DEVICE_DEACTIVATED"))
                    .Select((msg) => msg.Param as string)
                    .Where((x) => x == deviceId)
                    .Subscribe((x) => this.OnDeviceActiveChanged());
            }
            catch (Exception e)
            {
                Log.FuncE(e.Message, ".ctor");
                this.PLCNet = null;
            }

            _monitorPlcInterfaceMap.OnTimeout += MonitorPlcInterfaceMap;
        }

        /// <summary>
        /// Runs on each timer tick: first the heartbeat, then the request bits. Item2 of each
        /// ReadBit tuple is the bit value; the status code in Item1 is not looked at here.
        /// </summary>
        public void MonitorPlcInterfaceMap() 
        {
            LiveStatusUpdate();

            var autoRequest = ReadBit(eCommonBitInput.PLC_AUTO_REQ).Item2;
            var manualRequest = ReadBit(eCommonBitInput.PLC_MANUAL_REQ).Item2;

            // When both requests are high, the tick ends before any change check, including the
            // RMS one, so the stored previous values stay as they were. Once one request drops,
            // the other is compared against its value from before the conflict and can still
            // publish its rising edge.
            if (autoRequest && manualRequest)
            {
                Log.I("PLC 에서 Auto Run Start 와 Manual 전환 신호가 동시에 들어왔습니다. 신호를 무시합니다.", nameof(MonitorPlcInterfaceMap));
                return;
            }

            // IsChangedBoolMonitoring is keyed by name and reports any change; only the rising
            // edge of a request publishes its event.
            if (ChangeChecker.IsChangedBoolMonitoring("MainSeqStart", autoRequest) && autoRequest)
            {
                EventPublisher.Publish(new EventMessage("PLC", "EventAutoRunStartRequest"));
            }

            if (ChangeChecker.IsChangedBoolMonitoring("MainSeqStop", manualRequest) && manualRequest)
            {
                EventPublisher.Publish(new EventMessage("PLC", "EventAutoRunStopRequest"));
            }

            // The RMS read request follows the same rising-edge rule under its own key, so one
            // event goes out each time the PLC raises the bit.
            var rms = ReadBit(eCommonBitInput.PLC_RMS_PARAMETER_READ_REQUEST).Item2;
            if (ChangeChecker.IsChangedBoolMonitoring("RmsParameterReadReq", rms) && rms)
            {
                EventPublisher.Publish(new EventMessage("PLC", "EventRmsParameterReadRequest"));
            }
        }

        /// <summary>
        /// Echoes the PLC heartbeat bit back to PC_LIVE_STATUS about one second after each change,
        /// and raises the PLC disconnect alarm when the bit has not changed for over 10 s. For
        /// example, the PLC bit goes true, the next tick records it, and the first tick more than
        /// 1000 ms later writes true. In simulation the method returns at once, so there is no echo
        /// and no alarm.
        /// </summary>
        private void LiveStatusUpdate() 
        {
            if (IsSimul)
                return;

            if (updateLiveWait)
            {
                //PLC Live status 인식하여 Toggle 하는 부분 Check,
                if (DateTime.Now.Subtract(Livetimer).TotalMilliseconds > 1000)
                {
                    updateLiveWait = false;
                    // Livetimer is not reset here, so the 10 s window still counts from the PLC's
                    // change, not from the echo.
                    WriteBit(eCommonBitOutput.PC_LIVE_STATUS, beforeLiveStatus);
                }
            }
            else
            {
                //If PLC Live bit is changed, Timer logic start. Live On, Off 에 대한 자체 타이머 구현,
                var plcLive = ReadBit(eCommonBitInput.PLC_LIVE_STATUS).Item2;
                // Changes are only detected outside the wait, so a PLC toggle that is undone
                // within the 1 s wait is never seen: the value read afterwards equals
                // beforeLiveStatus.
                if (plcLive != beforeLiveStatus)
                {
                    Livetimer = DateTime.Now;
                    beforeLiveStatus = plcLive;
                    updateLiveWait = true;
                }

                // DoActivate starts Livetimer at the activation time, so the first 10 s give the PLC
                // time to toggle. The alarm is raised each tick while the condition holds.
                if (DateTime.Now.Subtract(Livetimer).TotalMilliseconds > 10 * 1000)
                {
                    AlarmManager.Alarm(AlarmCode.ALARM_DEVICE_PLC_DISCONNECT, true, true);
                }
            }
        }

        public void RegisterMotion()
        {
        }

        /// <summary>
        /// Sets the monitor period and resets Livetimer before starting the timer and the base
        /// activation, so the disconnect check's 10 s grace counts from here. The memory map is
        /// reloaded whatever the base result. The heartbeat state is cleared only on success, and
        /// the base error code is returned either way.
        /// </summary>
        protected override int DoActivate(IDeviceConfig config)
        {
            IsLogModePLCDetail = false;

            this._monitorPlcInterfaceMap.UpdateRateUS = 100000;
            this.Livetimer = DateTime.Now;
            this._monitorPlcInterfaceMap.Start();
            
            int errCode = base.DoActivate(config);

            LoadMemoryMapFromFiles();

            if (errCode != 0)
            {
                return errCode;
            }
            this.beforeLiveStatus = false;
            this.updateLiveWait = false;

            return errCode;
        }

        /// <summary>
        /// Deactivates the base first, then stops the monitor timer and waits up to 1000 ms for it
        /// to report that it is not running. A timer that is still running yields -1000, which
        /// takes priority over a base error; otherwise the base code is returned, and logged when
        /// it is nonzero.
        /// </summary>
        protected override int DoDeactivate()
        {
            int errCode = base.DoDeactivate();

            this._monitorPlcInterfaceMap.Stop();

            if (!this.WaitUntilUpdateTerminateMonitor(1000, out var elapsedMS))
            {
                Log.E("Data update is not teminated yet", nameof(DoDeactivate));
                return -1000;
            }
            else if(errCode != 0)
            {
                Log.E("Deactivate is failed", nameof(DoDeactivate));
                return errCode;
            }

            return errCode;
        }

        /// <summary>
        /// Polls IsRunning every 10 ms, timeOutMS / 10 times, so 1000 gives 100 polls. On success,
        /// elapsedMS is the poll count times 10, counted rather than measured: stopping at the
        /// third poll reports 20. On timeout it stays at timeOutMS and false is returned. A
        /// timeOutMS below 10 makes zero polls and returns false without checking.
        /// </summary>
        public bool WaitUntilUpdateTerminateMonitor(int timeOutMS, out int elapsedMS)
        {
            elapsedMS = timeOutMS;

            var sleepMs = 10;
            int numsLoop = timeOutMS / sleepMs;
            int n = 0;
            while (n < numsLoop)
            {
                if (!this._monitorPlcInterfaceMap.IsRunning)
                {
                    elapsedMS = n * sleepMs;
                    return true;
                }
                else
                {
                    Thread.Sleep(sleepMs);
                }
                n++;
            }

            return false;
        }

        /// <summary>
        /// Runs on each activation or deactivation event of this device. The PLC motion thread is
        /// started only in simulation with at least one entry in _plcMotorList, and it is stopped
        /// on any deactivation.
        /// </summary>
        private void OnDeviceActiveChanged()
        {
            if (this.IsActivated)
            {
                if (IsSimul ==true && this._plcMotorList.Count > 0)
                {
                    this.StartPLCMotionThread();
                }
            }
            else 
            {
                this.StopPLCMotionThread();
            }
        }

        /// <summary>
        /// PLCMonitor's reconnect step treats a nonzero result as failure and retries after 10 s.
        /// </summary>
        public override int ReconnectNetwork()
        {
            return base.ReconnectNetwork();

        }

        /// <summary>
        /// Rebuilds the address maps and only warns for each of the four maps left empty. It
        /// returns nothing, so an empty map never stops the caller; it is called from the
        /// constructor and again from DoActivate.
        /// </summary>
        public void LoadMemoryMapFromFiles()
        {
            this.InitPLCAddress();

            if(this.BitInputs.Count == 0)
            {
                Log.W("No. of Bit Input MMap is zero", nameof(LoadMemoryMapFromFiles));
            }
            if (this.BitOutputs.Count == 0)
            {
                Log.W("No. of Bit Output MMap is zero", nameof(LoadMemoryMapFromFiles));
            }
            if (this.WordInputs.Count == 0)
            {
                Log.W("No. of Word Input MMap is zero", nameof(LoadMemoryMapFromFiles));
            }
            if (this.WordOutputs.Count == 0)
            {
                Log.W("No. of Word Output MMap is zero", nameof(LoadMemoryMapFromFiles));
            }
        }
        #endregion Constructor, Destructor, Initializer 

        #region Read and Write Device Point Wrapper

        /// <summary>
        /// Each wrapper casts the enum to its offset and fixes the device: MX_M for bits, MX_D for
        /// words and double words. The bool is true for the input enum and false in ReadOutBit,
        /// which reads back a bit the PC writes. Reads return (status, value), and a nonzero status
        /// means failure.
        /// </summary>
        public (int, bool) ReadBit(eCommonBitInput address)
        { return base.ReadBit((ushort)address, ePLCDevice.PLC_DEVICE_TYPE_MX_M, true); }

        public (int, bool) ReadOutBit(eCommonBitOutput address)
        { return base.ReadBit((ushort)address, ePLCDevice.PLC_DEVICE_TYPE_MX_M, false); }

        /// <summary>
        /// Write wrappers return the base status code; the report methods treat any nonzero value
        /// as failure.
        /// </summary>
        public int WriteBit(eCommonBitOutput addrOffset, bool onOff, ePLCDevice device = ePLCDevice.PLC_DEVICE_TYPE_MX_M, bool isOutput = true)
        { return base.WriteBit((int)addrOffset, onOff, ePLCDevice.PLC_DEVICE_TYPE_MX_M, isOutput); }

        public (int, short) ReadWord(eCommonWordInput address)
        { return base.ReadWord((ushort)address, ePLCDevice.PLC_DEVICE_TYPE_MX_D, true); }

        public int WriteWord(eCommonWordOutput addrOffset, short data, ePLCDevice device = ePLCDevice.PLC_DEVICE_TYPE_MX_D, bool isOutput = true)
        { return base.WriteWord((int)addrOffset, data, ePLCDevice.PLC_DEVICE_TYPE_MX_D, isOutput); }


        /// <summary>
        /// Reads an int from the given word-input offset; IsDoubleWord report items use it with the
        /// same single address as a word item.
        /// </summary>
        public (int, int) ReadDWord(eCommonWordInput address)
        { return base.ReadDWord((ushort)address, ePLCDevice.PLC_DEVICE_TYPE_MX_D, true); }

        public int WriteDWord(eCommonWordOutput addrOffset, int data, ePLCDevice device = ePLCDevice.PLC_DEVICE_TYPE_MX_D, bool isOutput = true)
        { return base.WriteDWord((int)addrOffset, data, ePLCDevice.PLC_DEVICE_TYPE_MX_D, isOutput); }
        #endregion

        #region PLC Report Data
        /// <summary>
        /// Reads every item flagged IsUpdate from the PLC word inputs into item.Value, and for
        /// IsThrow items writes that value back to a word output. It stops at the first failed read
        /// or write and returns that error, leaving earlier items already updated; 0 means every
        /// flagged item was handled. item.Address is cast to the word-input enum, so any numeric
        /// address passes, named or not.
        /// </summary>
        public int UpdateReportDatas(List<PLCReportData> list)
        {
            foreach (var item in list)
            {
                if (!item.IsUpdate)
                    continue;

                if (item.IsDoubleWord)
                {
                    var result = this.ReadDWord((eCommonWordInput)item.Address);

                    if (result.Item1 != 0)
                    {
                        Log.E("RMS Parameter Read Fail", nameof(UpdateReportDatas));
                        return (int)ePLCErrCode.PLC_WORD_READ_REQUEST_FAIL;
                    }

                    item.Value = result.Item2;

                    if (item.IsThrow)
                    {
                        // A ThrowAddress of 0 means the same offset as Address: Address 0x14 with
                        // ThrowAddress 0 writes to output offset 0x14. Output offset 0 can
                        // therefore be the throw target only when Address is also 0.
                        if(this.WriteDWord((eCommonWordOutput)(item.ThrowAddress == 0 ? item.Address : item.ThrowAddress), (int)item.Value)!= 0)
                        {
                            Log.E("RMS ThrowValue Write Fail (DWord): "+ item.DataName, nameof(UpdateReportDatas));
                            return (int)ePLCErrCode.PLC_WORD_WRITE_REQUEST_FAIL;
                        }
                    }
                }
                else
                {
                    var result = this.ReadWord((eCommonWordInput)item.Address);

                    if (result.Item1 != 0)
                    {
                        Log.E("RMS Parameter Read Fail", nameof(UpdateReportDatas));
                        return (int)ePLCErrCode.PLC_WORD_READ_REQUEST_FAIL;
                    }

                    item.Value = result.Item2;

                    if (item.IsThrow)
                    {
                        // Value is cast to short for the word write, which in the default
                        // unchecked context keeps only the low 16 bits.
                        if (this.WriteWord((eCommonWordOutput)(item.ThrowAddress == 0 ? item.Address : item.ThrowAddress), (short)item.Value) != 0)
                        {
                            Log.E("RMS ThrowValue Write Fail (Word): " + item.DataName, nameof(UpdateReportDatas));
                            return (int)ePLCErrCode.PLC_WORD_WRITE_REQUEST_FAIL;
                        }
                    }
                }
            }

            // The logged count is of the flagged items, which on this path equals the number read.
            Log.FuncI($"Update PLC Read Data (count : {list.Where(t => t.IsUpdate).ToList().Count})", "UpdateReportDatas");


            return 0;
        }

        /// <summary>
        /// Writes getValue() of each IsUpdate item to its Address in the word outputs, as a double
        /// word or a single word. The first failed write returns -1000, with earlier items already
        /// sent.
        /// </summary>
        public int UploadReportDatas(List<PLCReportData> list)
        {
            foreach (var item in list)
            {
                if (!item.IsUpdate)
                    continue;

                if (item.IsDoubleWord)
                {
                    if (this.WriteDWord((eCommonWordOutput)item.Address, item.getValue()) != 0)
                    {
                        Log.E("Upload PLC Report Data Write Fail", nameof(UploadReportDatas));
                        return -1000;
                    }
                }
                else
                {
                    // The short cast keeps the low 16 bits: 40000 goes out as -25536, and -1 as
                    // 0xFFFF.
                    if (this.WriteWord((eCommonWordOutput)item.Address, (short)item.getValue()) != 0)
                    {
                        Log.E("Upload PLC Report Data Write Fail", nameof(UploadReportDatas));
                        return -1000;
                    }
                }
            }

            Log.FuncI($"Upload PLC Report Data (count : {list.Where(t => t.IsUpdate).ToList().Count})", "UploadReportDatas");

            return 0;
        }
        #endregion


        #region PLC Address Define

        /// <summary>
        /// Offsets in the MX_M bit device that the PC writes; the wrappers cast them to an offset,
        /// and the pulse members sit in a separate block starting at 0x65.
        /// </summary>
        public enum eCommonBitOutput
        {
            // 요구사항 정리서_통신매뉴얼 2024.01.22 참고
            // MELSEC - Common Bit M Byte Address PC


            PC_LIVE_STATUS                      = 0X00, // PC 연결 Status (PC -> PLC)
            PC_AUTO_STATUS                      = 0X01, // Idle-> Auto -> Idle (PC -> PLC)
            PC_AUTO_COMPLETE                    = 0X02, // 장비 Auto Run 완료 -> PLC (PC -> PLC)
            PC_MANUAL_COMPLETE                  = 0X03, // PC Manual Mode 동작 완료 Ack, -> PLC (PC -> PLC)
            PC_LIGHT_ALARM_STATUS               = 0X04, // PC 장비 Light Alarm 상태
            PC_HEAVY_ALARM_STATUS               = 0X05, // PC 장비 Heavy Alarm 상태
            PC_DOOR_INTERLOCK                   = 0X06, // PC Door Interlock 상태
            PC_EMO_STATUS                       = 0X07, // PC EMO 상태
            PC_PAGE_CHANGE_COMPLETE             = 0X08, // PC Page 전환 Request
            PC_WELD_READY_ACK                   = 0X10, // PC Welding Ready Ack
            PC_WELD_BUSY                        = 0X11, // PC Weld 진행 중.
            PC_WELD_COMPLETE                    = 0X12, // PC Weld Complete 
            PC_WELD_NG_JUDGE                    = 0X14, // PC Weld NG Request
            PC_RMS_PARAMETER_READ_REQUEST_ACK   = 0X25, // PC Rms Current 값 Ack
            PC_AUTO_STATUS_P                    = 0X65, // PC 장비 Auto 상태 (Pulse)
            PC_AUTO_REQUEST_P                   = 0X66, // PC 장비 Auto 요청 (Pulse)    
            PC_LIGHT_ALARM_STATUS_P              = 0X68, // PC Light Alarm 발생 (Pulse)
            PC_HEAVY_ALARM_STATUS_P             = 0X69, // PC Heavy Alarm 발생 (Pulse)
            PC_WELD_P_READY_REQ                 = 0X74, // PC Welding Ready 요청 (Pulse)
            PC_WELD_P_BUSY                      = 0X75, // PC Welding 시작 (Pulse)
            PC_WELD_P_COMP_ACK                  = 0X76, // PC Welding 완료 (Pulse)
        }

        /// <summary>
        /// Offsets of the bits the PLC writes. MonitorPlcInterfaceMap polls PLC_LIVE_STATUS,
        /// PLC_AUTO_REQ, PLC_MANUAL_REQ and PLC_RMS_PARAMETER_READ_REQUEST. This request and
        /// PC_RMS_PARAMETER_READ_REQUEST_ACK share offset 0x25 in their separate maps.
        /// </summary>
        public enum eCommonBitInput
        {
            PLC_LIVE_STATUS                     = 0x00, // PLC Connect Live 상태 (PLC -> PC)
            PLC_AUTO_STATUS                     = 0x01, // Auto Run ->PLC (PLC -> PC)
            PLC_AUTO_REQ                        = 0x02, // 장비 Auto Run 시작 Request -> PLC (PLC -> PC)
            PLC_MANUAL_REQ                      = 0x03, // Manual 동작 Request (PLC -> PC)
            PLC_LIGHT_ALARM_STATUS              = 0x04, // PLC Light Alarm 상태
            PLC_HEAVY_ALARM_STATUS              = 0x05, // PLC Heavy Alarm 상태
            PLC_DOOR_INTERLOCK                  = 0x06, // PLC Door Interlock 상태
            PLC_EMO_STATUS                      = 0x07, // PLC Emerg Switch 상태
            PLC_PAGE_CHANGE_REQ                 = 0x08, // PLC Page 전환 Request (PLC -> PC)
            PLC_RMS_USED                        = 0x09, // PLC Rms 사용 여부 (PLC -> PC)
            PLC_WELD_READY_REQ                  = 0x10, // PLC Welding Ready Request
            PLC_WELD_WAIT                       = 0x11, // PLC Weld 진행 중.
            PLC_WELD_COMPLETE_ACK               = 0x12, // PLC Weld Complete Ack
            PLC_ALARM_RESET                     = 0x1E, // Alarm Reset
            PLC_RMS_PARAMETER_READ_REQUEST      = 0x25, // PLC Rms Current 조회 요청 (RMS 관련 Item)
            PLC_AUTO_STATUS_P                   = 0x65, // PLC Auto 상태 (Pulse)
            PLC_AUTO_REQ_P                      = 0x66, // PLC Auto 요청 (Pulse)
            PLC_MANUAL_REQ_P                    = 0x67, // PLC Manual 상태 (Pulse)
            PLC_LIGHT_ALARM_STATUS_P            = 0x68, // PLC Light Alarm 발생 (Pulse)
            PLC_HEAVY_ALARM_STATUS_P            = 0x69, // PLC Heavy Alarm 발생 (Pulse)
            PLC_DOOR_INTERLOCK_P                = 0x6A, // PLC Door Interlock 발생 (Pulse)
            PLC_EMO_STATUS_P                    = 0x6B, // PLC Emg Switch 발생 (Pulse)
            PLC_WELD_P_READY_REQ                = 0x74, // PLC Welding Ready 요청 (Pulse)
            PLC_WELD_P_WAIT                     = 0x75, // PLC Welding 실행 (Pulse)
            PLC_WELD_P_COMP_ACK                 = 0x76, // PLC Welding 완료 (Pulse)
        }

        /// <summary>
        /// Word offsets in the MX_D output device. The EMPTY_ members keep every offset from 0x00
        /// to 0x13 named, and each weld offset and displacement value is followed by an empty word.
        /// </summary>
        public enum eCommonWordOutput
        {
            PC_ERROR_CODE                       = 0x000, // 5678 : 각 HW 별 Error 발생, 0000 = Error 없음.
            PC_PAGE_NO                          = 0x001, // ex → Page 2 일 때 Current  hex 값 0x02 -> 10진 숫자 2 Write
            EMPTY_02                            = 0x002,
            EMPTY_03                            = 0x003,
            EMPTY_04                            = 0x004,
            EMPTY_05                            = 0x005,
            EMPTY_06                            = 0x006,
            EMPTY_07                            = 0x007,
            PC_WELD_OFFSET_X                    = 0x008, // WeldPos1 보정 값 (X) 
            EMPTY_09                            = 0x009,
            PC_WELD_OFFSET_Y                    = 0x00A, // WeldPos1 보정 값 (Y) 
            EMPTY_11                            = 0x00B,
            PC_DISPLACEMENT1_MEASUREMENT        = 0x00C, // WeldPos1 측정된 Displacement 값 (mm) 
            EMPTY_13                            = 0x00D,
            PC_DISPLACEMENT2_MEASUREMENT        = 0x00E, // WeldPos2 측정된 Displacement 값 (mm) 
            EMPTY_15                            = 0x00F,
            EMPTY_16                            = 0x010,
            EMPTY_17                            = 0x011,
            EMPTY_18                            = 0x012,
            EMPTY_19                            = 0x013,
        }

        /// <summary>
        /// Word offsets in the MX_D input device. The cell ID takes ten consecutive words (0x14 to
        /// 0x1D) and the lot ID eight (0x1E to 0x25); UpdateReportDatas casts plain addresses to
        /// this type.
        /// </summary>
        public enum eCommonWordInput
        {
            PLC_ERROR_CODE                      = 0x00, // PLC 오류 상태
            PLC_PAGE_NO                         = 0x01, // Current page no
            PLC_STEP_NO                         = 0x02, // Current step no
            EMPTY_03                            = 0x03,
            PLC_CURRENT_SLOT_NO                 = 0x04, // Current slot no
            EMPTY_05                            = 0x05,
            EMPTY_06                            = 0x06,
            EMPTY_07                            = 0x07,
            EMPTY_08                            = 0x08,
            EMPTY_09                            = 0x09,
            EMPTY_10                            = 0x0A,
            EMPTY_11                            = 0x0B,
            EMPTY_12                            = 0x0C,
            EMPTY_13                            = 0x0D,
            EMPTY_14                            = 0x0E,
            EMPTY_15                            = 0x0F,
            EMPTY_16                            = 0x10,
            EMPTY_17                            = 0x11,
            EMPTY_18                            = 0x12,
            EMPTY_19                            = 0x13,
            PLC_CELL_ID_01                      = 0x14, // Cell id
            PLC_CELL_ID_02                      = 0x15,
            PLC_CELL_ID_03                      = 0x16,
            PLC_CELL_ID_04                      = 0x17,
            PLC_CELL_ID_05                      = 0x18,
            PLC_CELL_ID_06                      = 0x19,
            PLC_CELL_ID_07                      = 0x1A,
            PLC_CELL_ID_08                      = 0x1B,
            PLC_CELL_ID_09                      = 0x1C,
            PLC_CELL_ID_10                      = 0x1D,
            PLC_LOT_ID_01                       = 0x1E, // Lot id
            PLC_LOT_ID_02                       = 0x1F,
            PLC_LOT_ID_03                       = 0x20,
            PLC_LOT_ID_04                       = 0x21,
            PLC_LOT_ID_05                       = 0x22,
            PLC_LOT_ID_06                       = 0x23,
            PLC_LOT_ID_07                       = 0x24,
            PLC_LOT_ID_08                       = 0x25,
        }

        /// <summary>
        /// AXIS_MAX_NUM equals the count of the real axes 0 to 3; None (-1) lies outside that
        /// range.
        /// </summary>
        public enum eAxis
        {
            None = -1,
            Stage_X = 0,
            Head_Y = 1,
            Head_Z = 2,
            Stage_T = 3,
            AXIS_MAX_NUM = 4
        }
        #endregion
    }


    /// <summary>
    /// Steps of a sequence that follow the PLC's activation and connection state. Decision steps
    /// return the name of the next step, and action steps return Ok and continue along the flow
    /// declared after them in Builder.
    /// </summary>
    public class PLCMonitor
    {
        static readonly Logger Log = new Logger("PLCMonitor");

        const int SLEEP_TIME_MS = 50;
        const int SLEEP_TIME_FOR_CLOSE_MS = SLEEP_TIME_MS * 4;
        /// <summary>
        /// Pause between failed reconnect attempts; ReconnectPLCNetwork blocks the sequence for
        /// this long.
        /// </summary>
        const int SLEEP_TIME_FOR_RECONNECT_MS = 10 * 1000;

        const string SEQ_INIT = "Init";
        const string CHECK_ACTIVE = "Check PLC Activation";
        const string MONITOR_NETWORK = "Monitor PLC Network status";
        const string MONITOR_ALARM = "Monitor Alarm change";
        const string MONITOR_SETTING = "Monitor Setting change";
        const string RECONNECT_NETWORK = "Reconnect to PLC";
        const string GO_CHECK_ACTIVE = "Go to check active";
        const string GO_MONITOR_NETWORK = "Go to monitor network";
        const string PLC_IS_DEACTIVATING = "PLC is deactivating";
        const string GO_RECONNECT_NETWORK = "Reconnect PLC Phase";

        /// <summary>
        /// Static and set only by Init, so every sequence built here shares the last controller
        /// assigned, and each decision relies on Init having run first.
        /// </summary>
        static PLCController _plc = null;

        /// <summary>
        /// Init leads to CheckActive, which blocks until the PLC is activated. The monitor loop
        /// then runs the network, alarm and setting steps plus GoToMonitorNetwork's 50 ms pause. A
        /// lost connection goes either to the reconnect pair, which retries every 10 s while the
        /// PLC is activated, or to PlcIsDeactivating when the data update timer has stopped. Both
        /// paths return through GO_CHECK_ACTIVE to CheckActive.
        /// </summary>
        public static SequenceBuilder Builder()
        {
            SequenceBuilder builder = new SequenceBuilder(1000, true, LogLevel.Normal);

            builder.AddAction(SEQ_INIT, Init);
            builder.AddDecision(CHECK_ACTIVE, CheckActive);
            builder.AddDecision(MONITOR_NETWORK, MonitorNetworkStatus);
            builder.AddDecision(MONITOR_ALARM, MonitorPLCAlarmStatus);
            builder.AddDecision(MONITOR_SETTING, MonitorPLCSettingStatus);

            builder.AddDecision(RECONNECT_NETWORK, ReconnectPLCNetwork);


            builder.AddDecision(GO_CHECK_ACTIVE, GoToCheckActive);
            builder.AddAction(GO_MONITOR_NETWORK, GoToMonitorNetwork);
            builder.AddAction(PLC_IS_DEACTIVATING, PlcIsDeactivating);
            builder.AddAction(GO_RECONNECT_NETWORK, GoToReconnectNetwork);

            builder.Flows(builder.Init > builder[SEQ_INIT] > builder[CHECK_ACTIVE]);
            builder.Flows(builder[CHECK_ACTIVE] > builder[MONITOR_NETWORK]);
            builder.Flows(builder[CHECK_ACTIVE] > builder.Final);

            //branch
            builder.Flows(builder[MONITOR_NETWORK] > builder[MONITOR_ALARM] > builder[MONITOR_SETTING] > builder[GO_MONITOR_NETWORK] > builder[MONITOR_NETWORK]);
            builder.Flows(builder[MONITOR_NETWORK] > builder[GO_RECONNECT_NETWORK]);
            builder.Flows(builder[MONITOR_ALARM] > builder[GO_RECONNECT_NETWORK]);
            builder.Flows(builder[MONITOR_SETTING] > builder[GO_RECONNECT_NETWORK]);
            builder.Flows(builder[GO_RECONNECT_NETWORK] > builder[RECONNECT_NETWORK] > builder[GO_RECONNECT_NETWORK]);
            builder.Flows(builder[RECONNECT_NETWORK] > builder[GO_CHECK_ACTIVE]);

            builder.Flows(builder[MONITOR_NETWORK] > builder[PLC_IS_DEACTIVATING]);
            builder.Flows(builder[MONITOR_ALARM] > builder[PLC_IS_DEACTIVATING]);
            builder.Flows(builder[MONITOR_SETTING] > builder[PLC_IS_DEACTIVATING]);
            builder.Flows(builder[PLC_IS_DEACTIVATING] > builder[GO_CHECK_ACTIVE] > builder[CHECK_ACTIVE]);

            builder.OnStopped(OnStopped);
            builder.OnForceError(OnForceError);

            return builder;
        }

        private static void OnForceError(SequenceContext arg1, string arg2)
        {
            Log.E($"Enter Forced Error phase", nameof(OnForceError));
        }

        private static void OnStopped(SequenceContext obj)
        {
            Log.I($"Enter Stopped phase", nameof(OnStopped));
        }

        const int TIME_OUT = 2000;
        /// <summary>
        /// Routes both the reconnect path and the deactivating path back to the activation wait.
        /// </summary>
        private static string GoToCheckActive(SequenceContext context, string id, ICollection<string> branches, SequenceActionResult param)
        {
            return CHECK_ACTIVE;
        }

        /// <summary>
        /// While the PLC is activated, a failed reconnect sleeps 10 s and loops back through
        /// GO_RECONNECT_NETWORK. A success, or a PLC that is no longer activated, goes to the
        /// activation check, so monitoring restarts from CheckActive.
        /// </summary>
        private static string ReconnectPLCNetwork(SequenceContext context, string id, ICollection<string> branches, SequenceActionResult param)
        {
            if( _plc.IsActivated)
            {
                if(_plc.ReconnectNetwork() != 0 )
                {
                    Log.E($"PLC reconnection is failed. Retry after 10 [s]", nameof(ReconnectPLCNetwork));
                    Thread.Sleep(SLEEP_TIME_FOR_RECONNECT_MS);
                    return GO_RECONNECT_NETWORK;
                }
                else
                {
                    return GO_CHECK_ACTIVE;
                }
            }
            else
            {
                return GO_CHECK_ACTIVE;
            }

        }

        private static SequenceActionResult GoToReconnectNetwork(SequenceContext context, string id, SequenceActionResult param)
        {
            return SequenceAction.Ok();
        }

        /// <summary>
        /// Waits up to 1000 ms for deactivation and only logs the outcome. On timeout it adds a 50
        /// ms pause, and in both cases it returns Ok, so the sequence moves on to the activation
        /// check.
        /// </summary>
        private static SequenceActionResult PlcIsDeactivating(SequenceContext context, string id, SequenceActionResult param)
        {
            int timeout = 1000;
            if (_plc.WaitUntilDeactivated(timeout, out int elapsedMS))
            {
                Log.I($"PLC is deactivated: {elapsedMS} [ms] elapsed", nameof(PlcIsDeactivating));
            }
            else
            {
                Log.W($"PLC is deactivating: {elapsedMS} [ms] elapsed", nameof(PlcIsDeactivating));
                Thread.Sleep(SLEEP_TIME_MS);
            }
            return SequenceAction.Ok();
        }

        /// <summary>
        /// This 50 ms pause sets the polling period of the monitor loop.
        /// </summary>
        private static SequenceActionResult GoToMonitorNetwork(SequenceContext context, string id, SequenceActionResult param)
        {
            Thread.Sleep(SLEEP_TIME_MS);
            return SequenceAction.Ok();
        }

        /// <summary>
        /// Passes straight on to the step that closes the monitor loop.
        /// </summary>
        private static string MonitorPLCSettingStatus(SequenceContext context, string id, ICollection<string> branches, SequenceActionResult param)
        {
            return GO_MONITOR_NETWORK;
        }

        /// <summary>
        /// Passes straight on to the setting step.
        /// </summary>
        private static string MonitorPLCAlarmStatus(SequenceContext context, string id, ICollection<string> branches, SequenceActionResult param)
        {
            return MONITOR_SETTING;
        }

        /// <summary>
        /// A connected PLC goes on to the alarm step. When disconnected, a stopped _dataUpdateTimer
        /// is taken as deactivation, and a running one as a dropped link to reconnect.
        /// </summary>
        private static string MonitorNetworkStatus(SequenceContext context, string id, ICollection<string> branches, SequenceActionResult param)
        {
            // Monitor Device status and update Network status

            if (_plc.IsConnected)
            {
                return MONITOR_ALARM;
            }
            else 
            {
                if (_plc._dataUpdateTimer.IsRunning == false)
                {
                    Log.I($"MonitorNetworkStatus(): PLC is deactivating", nameof(MonitorNetworkStatus));
                    return PLC_IS_DEACTIVATING;
                }
                else
                {
                    Log.I($"Try to reconnect to PLC", nameof(MonitorNetworkStatus));
                    return GO_RECONNECT_NETWORK;
                }
            }
        }

        /// <summary>
        /// Blocks the sequence, polling IsActivated every 50 ms, until the PLC is activated or
        /// context.Stopped is set.
        /// </summary>
        private static string CheckActive(SequenceContext context, string id, ICollection<string> branches, SequenceActionResult param)
        {
            while (context.Stopped == false)
            {
                if (_plc.IsActivated)
                {
                    Log.I($"PLC is activated: --> Monitor PLC Network state", nameof(CheckActive));
                    return MONITOR_NETWORK;
                }

                Thread.Sleep(SLEEP_TIME_MS);
            }

            Log.W("Fatal error or Seq. Stop is occurred: --> Final", nameof(CheckActive));
            // to close this thread
            return "#FINAL#";
        }

        /// <summary>
        /// Has to run before any decision step: it takes the device registered as "PLC", and the
        /// as-cast gives null when that device is missing or of another type.
        /// </summary>
        private static SequenceActionResult Init(SequenceContext context, string id, SequenceActionResult param)
        {
            _plc = context.Devices["PLC"] as PLCController;
            return SequenceAction.Ok();
        }
    }
}
