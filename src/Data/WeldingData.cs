/*
 * Holds per-cell run state for welding: process timestamps, tact time, production counters, IDs,
 * judgement strings, the scanner field image, and the PLC values to upload. PLCReportData is one
 * PLC-bound value with an address, decimal places, word size and an optional throw address.
 * WeldingData copies these values from the "UploadDatas" settings when it is constructed, and
 * Clear resets the IDs and each upload value between cells.
 */
using Aurora;
using Aurora.View;
using Matrox.MatroxImagingLibrary;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows;
using VisionCommon;
using WeldingCommon.Devices.Laser;
using WeldingCommon.Settings;

namespace WeldingCommon.Data
{
	public class PLCReportData : ReportData
	{
		public PLCReportData(string uploadName) : base(uploadName)
		{

		}

		public override object Clone()
		{
			// DataName is passed to the constructor and set again later, so the clone carries the
			// same name either way.
			var item = new PLCReportData(DataName);
			item.Address = Address;
			item.IsUpdate = IsUpdate;
			item.PlacePoint = PlacePoint;
			item.IsDoubleWord = IsDoubleWord;
			item.DataName = DataName;
			item.Value = Value;
			item.IsThrow = IsThrow;
			item.ThrowAddress = ThrowAddress;

			return item;
		}

		private int _Address;
		public int Address
		{
			get => _Address;
			set => SetProperty(ref _Address, value);
		}

		private bool _IsUpdate;
		public bool IsUpdate
		{
			get => _IsUpdate;
			set => SetProperty(ref _IsUpdate, value);
		}

		private bool _IsDoubleWord;
		public bool IsDoubleWord
		{
			get => _IsDoubleWord;
			set => SetProperty(ref _IsDoubleWord, value);
		}

		private int _PlacePoint;
		public int PlacePoint
		{
			get => _PlacePoint;
			set => SetProperty(ref _PlacePoint, value);
		}

		private bool _IsThrowValue;

		public bool IsThrow
		{
			get => _IsThrowValue;
			set => SetProperty(ref _IsThrowValue, value);
		}

		private int _ThrowAddress;
		public int ThrowAddress
		{
			get => _ThrowAddress;
			set => SetProperty(ref _ThrowAddress, value);
		}

		public int getValue()
		{
			// The value is scaled up by 10 to the power PlacePoint and truncated toward zero. For
			// example, Value 2.5 with PlacePoint 1 gives 25.
			return (int)(Value * Math.Pow(10, PlacePoint));
		}

		public T readValue<T>(T fallback = default) where T : IConvertible
		{
			// The fallback is returned whenever IsUpdate is false, whatever Value holds.
			if (!IsUpdate) return fallback;
			var value = Utils.ConvertHelper.DownScaleDecimal(Value, PlacePoint);
			if (typeof(T) == typeof(int))
				return (T)(object)decimal.ToInt32(Math.Round(value, 0, MidpointRounding.AwayFromZero));
			if (typeof(T) == typeof(long))
				return (T)(object)decimal.ToInt64(Math.Round(value, 0, MidpointRounding.AwayFromZero));
			// Other target types go through Convert.ChangeType with invariant culture, so string
			// output does not depend on the machine locale.
			return (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
		}
	}

	public class WeldingData : NotifyPropertyChangedBase
	{
		protected readonly Aurora.Api.Logger Log = new Aurora.Api.Logger(nameof(WeldingData));

		public WeldingData()
		{
			var aurora = Status.AuroraEnv;
			SettingUploadDataList settings = aurora.SettingEntry["UploadDatas"] as SettingUploadDataList;

			foreach (var item in settings.PlcUploadList)
				UploadProcessDatas.Add(item.Clone() as PLCReportData);
		}

		private DateTime _AutoRunStartTime;
		public DateTime AutoRunStartTime
		{
			get => _AutoRunStartTime;
			set => SetProperty(ref _AutoRunStartTime, value);
		}

		private DateTime _LoadStartTime;
		public DateTime LoadStartTime
		{
			get => _LoadStartTime;
			set => SetProperty(ref _LoadStartTime, value);
		}

		private DateTime _WeldingStartTime;
		public DateTime WeldingStartTime
		{
			get => _WeldingStartTime;
			set => SetProperty(ref _WeldingStartTime, value);
		}

		private TimeSpan _TactTime_Welding;
		public TimeSpan TactTime_Welding
		{
			get => _TactTime_Welding;
			set => SetProperty(ref _TactTime_Welding, value);
		}

		private DateTime _WeldingEndTime;
		public DateTime WeldingEndTime
		{
			get => _WeldingEndTime;
			set
			{
				// The tact time is computed from the start time already stored, so
				// WeldingStartTime must be set before WeldingEndTime. For example, an end 12.5 s
				// after the start gives a TactTime_Welding of 12.5 s.
				TactTime_Welding = value - WeldingStartTime;
				SetProperty(ref _WeldingEndTime, value);
			}
		}

		private DateTime _UnloadStartTime;
		public DateTime UnloadStartTime
		{
			get => _UnloadStartTime;
			set => SetProperty(ref _UnloadStartTime, value);
		}

		private string _WeldingSpanTimeMilliseconds;
		public string WeldingSpanTimeMilliseconds
		{
			get => _WeldingSpanTimeMilliseconds;
			set => SetProperty(ref _WeldingSpanTimeMilliseconds, value);
		}

		private uint _TodayProduct;
		public uint TodayProduct
		{
			get => _TodayProduct;
			set => SetProperty(ref _TodayProduct, value);
		}

		private uint _TotalProduct;
		public uint TotalProduct
		{
			get => _TotalProduct;
			set => SetProperty(ref _TotalProduct, value);
		}


		private string _CellId;
		public string CellId
		{
			get => _CellId;
			set => SetProperty(ref _CellId, value);
		}

		private string _LotId;
		public string LotId
		{
			get => _LotId;
			set => SetProperty(ref _LotId, value);
		}

		private string _LBAD_Judge;
		public string LBAD_Judge
		{
			get => _LBAD_Judge;
			set => SetProperty(ref _LBAD_Judge, value);
		}

		private string _LDD_Judge;
		public string LDD_Judge
		{
			get => _LDD_Judge;
			set => SetProperty(ref _LDD_Judge, value);
		}

		private bool _IsVisionNG;
		public bool IsVisionNG
		{
			get => _IsVisionNG;
			set => SetProperty(ref _IsVisionNG, value);
		}

		private MIL_ID _ScannerFiledImage;
		/// <summary>
		/// The MIL image handle and the upload list are excluded from JSON serialization.
		/// </summary>
		[JsonIgnore]
		public MIL_ID ScannerFiledImage
		{
			get => _ScannerFiledImage;
			set => SetProperty(ref _ScannerFiledImage, value);
		}

		private List<PLCReportData> _UploadProcessDatas = new List<PLCReportData>();
		[JsonIgnore]
		public List<PLCReportData> UploadProcessDatas
		{
			get => _UploadProcessDatas;
			set => SetProperty(ref _UploadProcessDatas, value);
		}

		private object _LockObj = new object();


		virtual public void Clear()
		{
			CellId = string.Empty;
			LotId = string.Empty;

			// Only the values are reset, so names, addresses and scaling from settings stay in
			// place. Timestamps, counters and judgements are left as they are.
			foreach (var item in UploadProcessDatas)
				item.Value = 0;
		}
	}
}
