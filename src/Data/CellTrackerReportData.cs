/*
 * Report value type whose Clone copies DataName and Value into a new CellTrackerReportData
 * instance.
 */
namespace WeldingCommon.Data
{
	public class CellTrackerReportData : ReportData
	{
		public CellTrackerReportData(string dataName) : base(dataName)
		{
		}

		public override object Clone()
		{
			var item = new CellTrackerReportData("");
			item.DataName = DataName;
			item.Value = Value;

			return item;
		}
	}
}
