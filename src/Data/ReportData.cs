/*
 * Base for a named numeric report value with change notification. Subclasses supply Clone, and
 * Clear resets only Value to zero, leaving the name intact.
 */
using Aurora.View;
using System;

namespace WeldingCommon.Data
{
	public abstract class ReportData : NotifyPropertyChangedBase, ICloneable
	{
		public abstract object Clone();

		private string _DataName;
		[System.ComponentModel.ReadOnly(false)]
		public string DataName
		{
			get => _DataName;
			set => SetProperty(ref _DataName, value);
		}

		private double _Value;
		/// <summary>
		/// Browsable(false) hides Value from property grids, while DataName stays editable.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public double Value
		{
			get => _Value;
			set => SetProperty(ref _Value, value);
		}



		public ReportData(string dataName)
		{
			DataName = dataName;
		}

		virtual public void Clear()
		{
			Value = 0;
		}
	}
}
