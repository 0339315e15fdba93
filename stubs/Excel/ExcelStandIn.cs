// Stand-in for Microsoft Excel behind the Office interop (Application, Workbooks, Workbook, Sheets, Worksheet,
// Range): not Excel. It implements the project's own interop declarations and hands each call on to ClosedXML, so
// opening a workbook, reading the used range, writing cells and saving work on a real .xlsx file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>The class `new Application()` creates: keeps the workbooks it opened or added.</summary>
    public class ApplicationClass : Application
    {
        private readonly WorkbooksClass _workbooks = new WorkbooksClass();

        public Workbooks Workbooks => _workbooks;

        /// <summary>First sheet of the workbook opened or added last, as Excel shows it; null with none open.</summary>
        public object ActiveSheet => _workbooks.Items.Count == 0 ? null : _workbooks.Items[_workbooks.Items.Count - 1].Sheets[1];

        public void Quit()
        {
            foreach (WorkbookClass workbook in _workbooks.Items.ToList()) workbook.Close();
        }
    }

    public class WorkbooksClass : Workbooks
    {
        internal readonly List<WorkbookClass> Items = new List<WorkbookClass>();

        public Workbook Add(object Template = null)
        {
            XLWorkbook book = new XLWorkbook();
            book.AddWorksheet("Sheet1");
            return Keep(new WorkbookClass(book, this));
        }

        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null, object Password = null, object WriteResPassword = null, object IgnoreReadOnlyRecommended = null, object Origin = null, object Delimiter = null, object Editable = null, object Notify = null, object Converter = null, object AddToMru = null, object Local = null, object CorruptLoad = null)
        {
            return Keep(new WorkbookClass(new XLWorkbook(Filename), this));
        }

        private Workbook Keep(WorkbookClass workbook)
        {
            Items.Add(workbook);
            return workbook;
        }

        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public class WorkbookClass : Workbook
    {
        private readonly XLWorkbook _book;
        private readonly WorkbooksClass _owner;

        internal WorkbookClass(XLWorkbook book, WorkbooksClass owner)
        {
            _book = book;
            _owner = owner;
            Sheets = new SheetsClass(book);
        }

        public Sheets Sheets { get; }

        /// <summary>Closes without saving: changes reach the file only through SaveAs.</summary>
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            _owner.Items.Remove(this);
            _book.Dispose();
        }
    }

    public class SheetsClass : Sheets
    {
        private readonly XLWorkbook _book;

        internal SheetsClass(XLWorkbook book) { _book = book; }

        /// <summary>Index: 1-based position or sheet name.</summary>
        public object this[object Index] => new WorksheetClass(Index is string name ? _book.Worksheet(name) : _book.Worksheet(Convert.ToInt32(Index)));

        public IEnumerator GetEnumerator() => _book.Worksheets.Select(sheet => new WorksheetClass(sheet)).GetEnumerator();
    }

    public class WorksheetClass : _Worksheet
    {
        private readonly IXLWorksheet _sheet;

        internal WorksheetClass(IXLWorksheet sheet) { _sheet = sheet; }

        public Range Cells => new RangeClass(_sheet.Range(1, 1, XLHelper.MaxRowNumber, XLHelper.MaxColumnNumber));

        /// <summary>From the first to the last cell holding a value; A1 on an empty sheet, as in Excel.</summary>
        public Range UsedRange => new RangeClass(_sheet.RangeUsed() ?? _sheet.Range(1, 1, 1, 1));

        /// <summary>Saves the whole workbook under Filename.</summary>
        public void SaveAs(string Filename, object FileFormat = null, object Password = null, object WriteResPassword = null, object ReadOnlyRecommended = null, object CreateBackup = null, object AddToMru = null, object TextCodepage = null, object TextVisualLayout = null, object Local = null)
        {
            _sheet.Workbook.SaveAs(Filename);
        }
    }

    public class RangeClass : Range
    {
        private enum Kind { Cells, Rows, Columns }

        private readonly IXLRange _range;
        private readonly Kind _kind;

        internal RangeClass(IXLRange range) : this(range, Kind.Cells) { }

        private RangeClass(IXLRange range, Kind kind)
        {
            _range = range;
            _kind = kind;
        }

        public Range Rows => new RangeClass(_range, Kind.Rows);

        public Range Columns => new RangeClass(_range, Kind.Columns);

        /// <summary>Number of cells, or of rows/columns for the ranges Rows and Columns give.</summary>
        public int Count => _kind == Kind.Rows ? _range.RowCount() : _kind == Kind.Columns ? _range.ColumnCount() : _range.RowCount() * _range.ColumnCount();

        /// <summary>Cell at 1-based RowIndex/ColumnIndex from this range's top left cell.</summary>
        public object this[object RowIndex, object ColumnIndex]
        {
            get => new RangeClass(Cell(RowIndex, ColumnIndex).AsRange());
            set => Cell(RowIndex, ColumnIndex).Value = ToCellValue(value);
        }

        /// <summary>One value, or a 1-based [row, column] array of values for more than one cell, as Excel gives it.</summary>
        public object get_Value(object RangeValueDataType = null)
        {
            if (_range.RowCount() == 1 && _range.ColumnCount() == 1) return ToObject(_range.FirstCell().Value);

            object[,] values = (object[,])Array.CreateInstance(typeof(object), new[] { _range.RowCount(), _range.ColumnCount() }, new[] { 1, 1 });
            foreach (IXLCell cell in _range.Cells())
            {
                values[cell.Address.RowNumber - _range.RangeAddress.FirstAddress.RowNumber + 1, cell.Address.ColumnNumber - _range.RangeAddress.FirstAddress.ColumnNumber + 1] = ToObject(cell.Value);
            }
            return values;
        }

        /// <summary>An array fills the cells from its first element on; one value goes into every cell.</summary>
        public void set_Value(object RangeValueDataType, object p1)
        {
            if (p1 is object[,] values)
            {
                for (int r = 0; r < values.GetLength(0); r++)
                    for (int c = 0; c < values.GetLength(1); c++)
                        _range.Cell(r + 1, c + 1).Value = ToCellValue(values[values.GetLowerBound(0) + r, values.GetLowerBound(1) + c]);
            }
            else
            {
                _range.Value = ToCellValue(p1);
            }
        }

        public IEnumerator GetEnumerator() => _range.Cells().Select(cell => new RangeClass(cell.AsRange())).GetEnumerator();

        private IXLCell Cell(object row, object column) => _range.Cell(Convert.ToInt32(row), Convert.ToInt32(column));

        private static XLCellValue ToCellValue(object value)
        {
            if (value is RangeClass other) return other._range.FirstCell().Value;
            return value == null || value is DBNull ? Blank.Value : XLCellValue.FromObject(value);
        }

        /// <summary>Numbers come back as double, as from Excel; an empty cell as null.</summary>
        private static object ToObject(XLCellValue value)
        {
            switch (value.Type)
            {
                case XLDataType.Blank: return null;
                case XLDataType.Boolean: return value.GetBoolean();
                case XLDataType.Number: return value.GetNumber();
                case XLDataType.DateTime: return value.GetDateTime();
                case XLDataType.TimeSpan: return value.GetTimeSpan().TotalDays;
                default: return value.ToString();
            }
        }
    }
}
