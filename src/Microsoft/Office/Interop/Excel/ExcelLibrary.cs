/*
 * Declares local COM interop types for the Excel object model: the application, workbook
 * collections, workbooks, sheets, worksheets and ranges. Each interface's Guid names the Excel
 * interface it stands for. TypeIdentifier lets the runtime treat each type as equivalent to the
 * interop type with the same identity, so the full interop assembly need not be referenced.
 * Members have no body: the COM runtime carries each call to Excel, and DispId values select the
 * member Excel runs. A typical path is Application, then Workbooks.Open or Add, then Sheets[1]
 * cast to _Worksheet, then Cells or UsedRange for Range values, and finally Close and Quit.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// `new Application()` creates the class named by CoClass; only the members used by this program are declared.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("000208D5-0000-0000-C000-000000000046")]
    [global::System.Runtime.InteropServices.CoClass(typeof(ApplicationClass))]
    [global::System.Runtime.InteropServices.TypeIdentifier]
    public interface Application
    {
        /// <summary>
        /// Returns the workbook collection of this Excel instance. DispId 572 is the identifier
        /// Excel uses for this property, and late-bound calls find the property by that number.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(572)]
        Workbooks Workbooks
        {
            // InternalCall with no body means the runtime's COM interop performs the call and
            // marshals the returned pointer as an interface.
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [global::System.Runtime.InteropServices.DispId(572)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Returns the active sheet as a plain object. Callers cast it to _Worksheet to reach
        /// Cells, UsedRange and SaveAs.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(307)]
        object ActiveSheet
        {
            // Marshalled as IDispatch, so the object stays late-bound until it is cast.
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [global::System.Runtime.InteropServices.DispId(307)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.IDispatch)]
            get;
        }

        /// <summary>
        /// Shuts down the Excel application behind this object. Workbooks and ranges obtained from
        /// it should not be used afterwards.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(302)]
        void Quit();
    }
    /// <summary>
    /// Workbook has the same Guid as _Workbook and adds no members. A returned Workbook reaches
    /// Close and Sheets through its base interface.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("000208DA-0000-0000-C000-000000000046")]
    [global::System.Runtime.InteropServices.TypeIdentifier]
    public interface Workbook : _Workbook
    {
    }
    /// <summary>
    /// DefaultMember marks _Default as the collection's default member for late-bound access.
    /// IEnumerable lets foreach walk the open workbooks.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("000208DB-0000-0000-C000-000000000046")]
    [global::System.Reflection.DefaultMember("_Default")]
    [global::System.Runtime.InteropServices.TypeIdentifier]
    public interface Workbooks : global::System.Collections.IEnumerable
    {
        /// <summary>
        /// Creates a new workbook. Leaving Template out gives a blank default workbook.
        /// LCIDConversion(1) makes the runtime insert the caller's locale ID as the second
        /// unmanaged argument, right after Template.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(181)]
        [global::System.Runtime.InteropServices.LCIDConversion(1)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
        Workbook Add([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Template);

        /// <summary>
        /// Opens the file at Filename and returns its workbook. The 14 other parameters are
        /// optional VARIANTs and may be left out. Filename plus those 14 make 15 arguments, so
        /// LCIDConversion(15) puts the locale ID sixteenth, after CorruptLoad.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(1923)]
        [global::System.Runtime.InteropServices.LCIDConversion(15)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
        Workbook Open([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Filename, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object UpdateLinks, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object ReadOnly, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Format, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Password, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object WriteResPassword, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object IgnoreReadOnlyRecommended, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Origin, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Delimiter, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Editable, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Notify, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Converter, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object AddToMru, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Local, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object CorruptLoad);
    }
    /// <summary>
    /// Declares the workbook members used through Workbook: Close and Sheets.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("000208DA-0000-0000-C000-000000000046")]
    [global::System.Runtime.InteropServices.TypeIdentifier]
    public interface _Workbook
    {
        /// <summary>
        /// Closes the workbook. SaveChanges, Filename and RouteWorkbook are optional VARIANTs.
        /// Three arguments come before the locale ID, so LCIDConversion(3) passes it as the fourth.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.LCIDConversion(3)]
        [global::System.Runtime.InteropServices.DispId(277)]
        void Close([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object SaveChanges, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Filename, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object RouteWorkbook);

        /// <summary>
        /// Returns the sheets of this workbook. Individual sheets are reached through the Sheets
        /// indexer.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(485)]
        Sheets Sheets
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [global::System.Runtime.InteropServices.DispId(485)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }

    }
    /// <summary>
    /// InterfaceType(2) is ComInterfaceType.InterfaceIsIDispatch. Every Range call goes through
    /// IDispatch using its DispId, so members are found by those numbers, not by declaration order.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.InterfaceType(2)]
    [global::System.Runtime.InteropServices.Guid("00020846-0000-0000-C000-000000000046")]
    [global::System.Runtime.InteropServices.TypeIdentifier]
    public interface Range : global::System.Collections.IEnumerable
    {
        /// <summary>
        /// Columns and Rows return Ranges over the same cells, grouped by column or by row. Their
        /// Count is then the number of columns or rows. For example, UsedRange.Rows.Count gives the
        /// number of used rows.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(241)]
        Range Columns
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [global::System.Runtime.InteropServices.DispId(241)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;

        }

        /// <summary>
        /// Counts items in the grouping the range was reached through: cells for a plain range,
        /// columns for Columns and rows for Rows.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(118)]
        int Count
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [global::System.Runtime.InteropServices.DispId(118)]
            get;
        }

        /// <summary>
        /// The default member (DispId 0) is exposed as the indexer this[row, column]. Both indexes
        /// are VARIANTs and count from 1, so Cells[1, 1] is cell A1. The getter returns the
        /// addressed cell as an object, and callers usually cast it to Range.
        /// </summary>
        [global::System.Runtime.CompilerServices.IndexerName("_Default")]
        [global::System.Runtime.InteropServices.DispId(0)]
        object this[[global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object RowIndex, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object ColumnIndex]
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [global::System.Runtime.InteropServices.DispId(0)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            get;
            // The setter writes through the same default member. For example, Cells[2, 3] = 5 puts
            // 5 into C2.
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [global::System.Runtime.InteropServices.DispId(0)]
            [param: global::System.Runtime.InteropServices.In]
            [param: global::System.Runtime.InteropServices.Optional]
            [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            set;
        }

        [global::System.Runtime.InteropServices.DispId(258)]
        Range Rows
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [global::System.Runtime.InteropServices.DispId(258)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Value is a parameterized COM property, which C# cannot declare by name, so it appears as
        /// a get_Value/set_Value pair sharing DispId 6. RangeValueDataType selects the format, such
        /// as xlRangeValueDefault (10). For a multi-cell range the result is a 2-D object array
        /// whose indexes start at 1.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        [global::System.Runtime.CompilerServices.SpecialName]
        [global::System.Runtime.InteropServices.DispId(6)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
        object get_Value([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object RangeValueDataType);

        /// <summary>
        /// Writes p1 into the range. A scalar p1 fills every cell, and a 2-D array maps to the
        /// cells one by one. p1 comes second because the optional RangeValueDataType comes first,
        /// so callers pass Type.Missing for that slot.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        [global::System.Runtime.CompilerServices.SpecialName]
        [global::System.Runtime.InteropServices.DispId(6)]
        void set_Value([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object RangeValueDataType, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object p1);
    }

    /// <summary>
    /// Format selector for Range.Value. TypeIdentifier ties this local enum to the Excel
    /// type-library enum by scope and name, so the numbers pass through unchanged.
    /// </summary>
    [global::System.Runtime.InteropServices.TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlRangeValueDataType")]
    public enum XlRangeValueDataType
    {
        /// <summary>
        /// 10 requests the plain values. 11 and 12 request XML forms of the range.
        /// </summary>
        xlRangeValueDefault = 10,
        xlRangeValueXMLSpreadsheet = 11,
        xlRangeValueMSPersistXML = 12
    }

    /// <summary>
    /// The sheet collection of a workbook. IEnumerable allows foreach over it.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("000208D7-0000-0000-C000-000000000046")]
    [global::System.Runtime.InteropServices.TypeIdentifier]
    public interface Sheets : global::System.Collections.IEnumerable
    {
        /// <summary>
        /// Index is a required VARIANT: either a position counted from 1, such as 1 for the first
        /// sheet, or a sheet name. The getter returns an IDispatch object, which callers cast to
        /// _Worksheet.
        /// </summary>
        [global::System.Runtime.CompilerServices.IndexerName("_Default")]
        [global::System.Runtime.InteropServices.DispId(0)]
        object this[[global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Index]
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [global::System.Runtime.InteropServices.DispId(0)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.IDispatch)]
            get;
        }
    }
    /// <summary>
    /// Declares the worksheet members used for cell access and saving. Sheets, ActiveSheet and the
    /// casts above all lead here.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("000208D8-0000-0000-C000-000000000046")]
    [global::System.Runtime.InteropServices.TypeIdentifier]
    public interface _Worksheet
    {
        /// <summary>
        /// Covers every cell of the sheet. Index it with [row, column], both counting from 1.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(238)]
        Range Cells
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [global::System.Runtime.InteropServices.DispId(238)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Spans from the first to the last cell Excel counts as used, and it need not start at A1.
        /// Its Rows.Count and Columns.Count bound a read loop. LCIDConversion(0) makes the locale
        /// ID the getter's only unmanaged argument.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(412)]
        Range UsedRange
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [global::System.Runtime.InteropServices.DispId(412)]
            [global::System.Runtime.InteropServices.LCIDConversion(0)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Saves to Filename. FileFormat picks the file type, and it and the eight parameters after
        /// it are optional VARIANTs that may be left out.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(1925)]
        void SaveAs([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Filename, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object FileFormat, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Password, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object WriteResPassword, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object ReadOnlyRecommended, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object CreateBackup, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object AddToMru, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object TextCodepage, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object TextVisualLayout, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Local);

    }
}
