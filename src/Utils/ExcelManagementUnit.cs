/*
 * Moves tabular data between DataSet or DataTable objects and spreadsheet or delimited text files
 * along three routes. OLE DB is used after a file-signature check chooses the connection format,
 * Excel COM automation is used for single-sheet import and export, and plain stream readers and
 * writers handle tab-separated text. The class is static in use and keeps no state between calls.
 * Export and append methods report failures in a message box and do not throw, while the import
 * methods let exceptions reach the caller.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using System.Windows;
using System.Text;
using System.Linq;
using System.Text.RegularExpressions;
using DataTable = System.Data.DataTable;

namespace WeldingCommon.Utils
{
    public class ExcelManagementUnit
    {
        /// <summary>
        /// Placeholders: {0} is the file path, {1} is the HDR value "YES" or "NO", and {2} is the
        /// IMEX value. OpenExcel passes "1" and SaveExcel passes "0".
        /// </summary>
        private const string ConnectStrFrm_Excel97_2003 = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=\"{0}\";Mode=ReadWrite|Share Deny None;Extended Properties='Excel 8.0; HDR={1}; IMEX={2}';Persist Security Info=False";
        private const string ConnectStrFrm_Excel = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=\"{0}\";Mode=ReadWrite|Share Deny None;Extended Properties='Excel 12.0; HDR={1}; IMEX={2}';Persist Security Info=False";

        /// <summary>
        /// Excel 파일인지 파일 시그니처로 확인
        /// </summary>
        /// <param name="XlsFile"></param>
        /// <returns>-2 : 오류, -1 : Excel이 아님, 0 : 엑셀 97~2003, 1 : 엑셀 2007~</returns>
        public static int ExcelFileType(string XlsFile)
        {
            // Each row is a five-byte file prefix, and a matching row's index becomes the return
            // value, so row 0 returns 0 and row 1 returns 1, as in the summary.
            byte[,] id = {{0xD0 , 0xCF , 0x11 ,0xE0 , 0xA1},
                          {0x50 , 0x4B , 0x03 ,0x04 , 0x14}};

            int FileType = -1;

            FileInfo f = new FileInfo(XlsFile);
            // The file is opened before the try, so a missing or locked file throws to the caller;
            // -2 is returned only when the read after opening fails.
            FileStream fs = f.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            try
            {
                byte[] Sig = new byte[5] { 0, 0, 0, 0, 0 };
                fs.Read(Sig, 0, 5);

                // Bytes are compared in order, and the first mismatch breaks to the next row. Only
                // a row whose fifth byte also matches sets FileType, which then stops the outer
                // loop. If no row matches, -1 stays.
                for (int i = 0; i < 2; i++)
                {
                    for (int p = 0; p < 5; p++)
                    {
                        if (Sig[p] != id[i, p]) break;
                        if (p == 4) FileType = i;
                    }
                    if (FileType >= 0) break;
                }
            }
            catch
            {
                FileType = -2;
            }
            finally
            {
                fs.Close();
            }

            return FileType;
        }

        /// <summary>
        /// Excel 파일을 DataSet로 전달합니다.
        /// </summary>
        /// <param name="FileName">Excel의 파일명</param>
        /// <param name="UseHeader"></param>
        /// <returns></returns>
        private static DataSet OpenExcel(string FileName, bool UseHeader)
        {
            DataSet DS = null;
            string[] aryHeader = { "NO", "YES" };

            string useHeader = "", connect_str = "";
            // UseHeader true selects "YES", so the first sheet row supplies the column names.
            if (UseHeader) useHeader = aryHeader[1]; else useHeader = aryHeader[0];

            // Results -2 and -1 become exceptions, and 0 or 1 selects the older or newer
            // connection format.
            int xlsType = ExcelFileType(FileName);

            switch (xlsType)
            {
                case -2:	// file not found
                    throw new Exception(FileName + "의 형식검사중 오류가 발생하였습니다.");
                case -1:	// file is not excel type
                    throw new Exception(FileName + "은 엑셀 파일형식이 아닙니다.");
                case 0:		// excel 97 ~ 2003
                    connect_str = string.Format(ConnectStrFrm_Excel97_2003, FileName, useHeader, "1");
                    break;
                case 1:
                    connect_str = string.Format(ConnectStrFrm_Excel, FileName, useHeader, "1");
                    break;
            }

            OleDbConnection conn = null;
            OleDbDataAdapter objAdapter = null;

            try
            {
                conn = new OleDbConnection(connect_str);
                conn.Open();

                // The restriction array filters the schema rows on the fourth restriction, the
                // table type, so only "TABLE" entries are listed.
                DataTable dt = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });

                DS = new DataSet();

                foreach (DataRow dr in dt.Rows)
                {
                    objAdapter = new OleDbDataAdapter(dr["TABLE_NAME"].ToString(), conn);
                    // With TableDirect, the command text is the table name itself rather than a
                    // query.
                    objAdapter.SelectCommand.CommandType = CommandType.TableDirect;
                    // With AcceptChangesDuringFill false, the filled rows keep the Added row
                    // state.
                    objAdapter.AcceptChangesDuringFill = false;

                    // Only names containing "$" are filled. The DataTable name drops "$" and
                    // quotes, so "'My Sheet$'" is stored as "My Sheet".
                    string tblName = dr["TABLE_NAME"].ToString().Replace("$", string.Empty).Replace("'", string.Empty);
                    if (dr["TABLE_NAME"].ToString().Contains("$"))
                        objAdapter.Fill(DS, tblName);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (conn != null) conn.Close();
            }

            return DS;
        }

        /// <summary>
        /// DataSet를 Excel 파일로 전달합니다.
        /// 전달 하는 데이터만 엑셀 파일에 입력되므로, 별도의 Clear함수(excel의 데이터 Table 모두삭제)는 필요 없다.
        /// </summary>
        /// <param name="FileName">Excel의 파일명</param>
        /// <param name="DS">저장하고자 하는 DataSet</param>
        /// <param name="ExistDel">이미 파일이 존재 할 경우 지우고 사용여부</param>
        /// <param name="OldExcel">Excel 97~2003 타입으로 만들것인지 여부</param>
        /// <returns></returns>
        private static bool SaveExcel(string FileName, DataSet DS, bool ExistDel, bool OldExcel)
        {
            // When the file exists and ExistDel is false, true is returned without writing
            // anything.
            bool isSave = true;
            // 덮어쓸 것이냐 추가할 것이냐??
            if (File.Exists(FileName)) if (ExistDel) File.Delete(FileName); else return isSave;

            // Data is written to FileName plus an extension, and the finally block renames it back
            // to FileName: "out" is written as "out.xlsx" and then moved to "out".
            string newFileName = FileName;
            OleDbConnection conn = null;

            try
            {
                OleDbCommand objCmd = null;
                string connectionString = "";
                if (OldExcel)
                {
                    newFileName += ".xls";
                    connectionString = string.Format(ConnectStrFrm_Excel97_2003, newFileName, "YES", "0");
                }
                else
                {
                    newFileName += ".xlsx";
                    connectionString = string.Format(ConnectStrFrm_Excel, newFileName, "YES", "0");
                }
                conn = new OleDbConnection(connectionString);
                conn.Open();

                foreach (DataTable dt in DS.Tables)
                {
                    string strTableName = dt.TableName;
                    StringBuilder sbQuery = new StringBuilder();
                    StringBuilder sbQuery2 = new StringBuilder();
                    foreach (DataColumn dc in dt.Columns)
                    {
                        if (sbQuery.Length > 0)
                        {
                            sbQuery.Append(",");
                            sbQuery2.Append(",");
                        }

                        // Every column is created as CHAR(255), so all values are stored as text,
                        // and single quotes in names are doubled.
                        sbQuery.Append("[" + dc.ColumnName.Replace("'", "''") + "] CHAR(255)");
                        sbQuery2.Append("[" + dc.ColumnName.Replace("'", "''") + "]");
                    }

                    // Table생성
                    objCmd = new OleDbCommand("CREATE TABLE [" + strTableName + "](" + sbQuery.ToString() + ")", conn);
                    objCmd.ExecuteNonQuery();

                    // 생성한 Table에 데이터 입력
                    foreach (DataRow dr in dt.Rows)
                    {
                        StringBuilder sbItems = new StringBuilder();
                        objCmd = new OleDbCommand();
                        objCmd.Connection = conn;
                        foreach (DataColumn dc in dt.Columns)
                        {
                            if (sbItems.Length > 0) sbItems.Append(",");
                            sbItems.Append("?");
                            // The "?" placeholders are positional, so values bind in the order
                            // added and the "@p" names only keep them distinct. Each value is
                            // stored through ToString.
                            objCmd.Parameters.AddWithValue("@p" + objCmd.Parameters.Count, dr[dc.ColumnName].ToString());
                        }
                        // Rows are inserted into the sheet name with "$" appended, the same form
                        // OpenExcel reads back.
                        objCmd.CommandText = "INSERT INTO [" + strTableName + "$](" + sbQuery2.ToString() + ") VALUES (" + sbItems.ToString() + ")";
                        objCmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception)
            {
                // Any failure returns false, but the finally block still closes the connection and
                // attempts the rename.
                isSave = false;
            }
            finally
            {
                if (conn != null) conn.Close();

                // A failed rename is swallowed, so the returned flag only reflects the write
                // itself.
                try
                {
                    if (File.Exists(newFileName))
                    {
                        File.Move(newFileName, FileName);
                    }
                }
                catch
                {
                }
            }

            return isSave;
        }

        //-------------------------- 이하 Simple Functions ---------------------------//

        /// <summary>
        /// Excel 본파일을 그대로 읽어서 DataSet로 넘김
        /// </summary>
        /// <param name="ExcelFile">Excel의 파일명</param>
        /// <returns></returns>
        public static DataSet OpenExcelDB(string ExcelFile)
        {
            return OpenExcel(ExcelFile, true);
        }

        /// <summary>
        /// DataSet를 Excel 파일로 전달합니다.
        /// 전달 하는 데이터만 엑셀 파일에 입력되므로, 별도의 Clear함수(excel의 데이터 Table 모두삭제)는 필요 없다.
        /// </summary>
        /// <param name="ExcelFile"></param>
        /// <param name="DS"></param>
        /// <returns></returns>
        public static bool SaveExcelDB(string ExcelFile, DataSet DS)
        {
            // Always deletes an existing file and always uses the newer format.
            return SaveExcel(ExcelFile, DS, true, false);
        }

        public static DataTable ImportFromExcel(string path, bool isFirstRowHeader = true)
        {
            // Excel COM Object
            Microsoft.Office.Interop.Excel.Application excelApp = new Microsoft.Office.Interop.Excel.Application();
            // This starts an Excel process through COM and opens the workbook in it.
            Workbook excelWorkbook = excelApp.Workbooks.Open(path); // Excel 파일 오픈
            // Sheet indexes are 1-based, so 1 is the first sheet.
            dynamic excelWorksheet = excelWorkbook.Sheets[1]; //첫번째시트 or 시트명("Sheet1")으로 지정 가능
            Microsoft.Office.Interop.Excel.Range range = excelWorksheet.UsedRange; // 데이터가 있는 Cell 범위 모두 얻기

            DataTable dt = new DataTable(); // DataSet 데이터를 우리가 사용하는 DataTable로 넘겨서 사용

            int rowCnt = range.Rows.Count; // 엑셀 Sheet 데이터의 Rows 갯수
            int colCnt = range.Columns.Count; // Columns 갯수

            // For a range of more than one cell, get_Value returns a 1-based array indexed [row,
            // column]; a single-cell range returns a scalar, and this cast then throws.
            object[,] valueArray = (object[,])range.get_Value(Microsoft.Office.Interop.Excel.XlRangeValueDataType.xlRangeValueDefault); // 데이터 타입

            int startRow = 1; // valueArray 데이터 참조를 위해 초기값 설정
            if (isFirstRowHeader)
            {
                foreach (int col in Enumerable.Range(1, valueArray.GetLength(1)))
                {
                    // A null header cell throws on ToString, and duplicate names throw in
                    // Columns.Add; both exceptions reach the caller.
                    dt.Columns.Add(valueArray[startRow, col].ToString());
                }

                startRow++; // 데이터 인덱스 첫행 해더행 제거위해 1증가
            }
            else
            {
                foreach (int col in Enumerable.Range(1, valueArray.GetLength(1)))
                {
                    // Unnamed columns get the default names Column1, Column2 and so on.
                    dt.Columns.Add();
                }
            }

            // startRow is the first data row: 2 with a header, 1 without. With 5 rows and a header,
            // rows 2 to 5 are read.
            foreach (int row in Enumerable.Range(startRow, valueArray.GetLength(0) - startRow + 1))
            {
                // Columns added by name or without one are string-typed, so numeric and date cell
                // values are stored as their string form.
                dt.Rows.Add((from col in Enumerable.Range(1, valueArray.GetLength(1)) select valueArray[row, col]).ToArray());
            }

            // COM객체곝계 끊기
            GC.Collect();
            GC.WaitForPendingFinalizers();

            //release com objects to fully kill excel process from running in the background
            Marshal.ReleaseComObject(range);
            Marshal.ReleaseComObject(excelWorksheet);

            //close and release
            excelWorkbook.Close();
            // The workbook is closed before Quit so the process can exit with no open documents.
            Marshal.ReleaseComObject(excelWorkbook);

            //quit and release
            excelApp.Quit();
            Marshal.ReleaseComObject(excelApp);

            return dt;
        }

        public static void ExportToExcel(string path, DataTable table)
        {
            // Only the last five characters are checked: "report.xlsx" and "report.xls" keep their
            // names, while "report" becomes "report.xlsx".
            if (!path.Substring(path.Length - 5, 5).Contains(".xls"))
            {
                path += ".xlsx";
            }

            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(path)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                }

                Microsoft.Office.Interop.Excel.Application excelApp = new Microsoft.Office.Interop.Excel.Application();
                // The new workbook becomes the active one, so ActiveSheet below is its first
                // sheet.
                excelApp.Workbooks.Add();

                dynamic excelWorksheet = excelApp.ActiveSheet;

                //write columns name
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    // Excel cells are 1-based. Row 1 holds the column names, so table row i goes
                    // to sheet row i + 2.
                    excelWorksheet.Cells[1, i + 1] = table.Columns[i].ColumnName;
                }

                // write columns data to excel file
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    for (int j = 0; j < table.Columns.Count; j++)
                    {
                        excelWorksheet.Cells[i + 2, j + 1] = table.Rows[i][j];
                    }
                }
                
                // An existing file is deleted first so that SaveAs creates the file fresh at this
                // path.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                excelWorksheet.SaveAs(path);
                excelApp.Quit();
            }
            catch (Exception ex)
            {
                // The error goes to a message box rather than the caller, so callers can't tell
                // from the return that the export failed.
                ShowError(string.Format("fail to save excel file.\n{0}", ex.Message));
            }
        }

        // Kept apart so that the callers also run where WPF is missing (Mono compiles a whole method at its first call).
        private static void ShowError(string message)
        {
            MessageBox.Show(message);
        }

        /// <summary>
        /// Despite the name, fields are split on tab characters, not commas, and all columns are
        /// string-typed.
        /// </summary>
        public static DataTable ImportFromCsv(string path, bool isFirstRowHeader = true)
        {
            DataTable dt = new DataTable();

            //creat object of stream reader and read csv file
            StreamReader objsreader = new StreamReader(path);
            //declare a string variable to Read each line
            //if first row contain header create header else not
            //continue upto last row
            var header = objsreader.ReadLine().Split('\t');

            if (isFirstRowHeader)
            {
                foreach (var item in header)
                {
                    dt.Columns.Add(item);
                }
            }
            else
            {
                // Without a header, the reader is reopened so the first line is read again as
                // data.
                foreach (var item in header)
                {
                    dt.Columns.Add();
                }
                objsreader.Close();
                objsreader = new StreamReader(path);
            }

            while (!objsreader.EndOfStream)
            {
                string[] fields = Regex.Split(objsreader.ReadLine(), "\t");
                DataRow dr = dt.NewRow();
                // The loop runs over the header's field count: extra fields on a line are ignored,
                // and a line with fewer fields throws.
                for (int i = 0; i < header.Length; i++)
                {
                    dr[i] = fields[i];
                }
                dt.Rows.Add(dr);
            }
            objsreader.Close();
            return dt;
        }

        public static DataTable ImportDataFromCsv(string path, bool isFirstRowHeader = true, char splitChar = '\t')
        {
            DataTable dt = new DataTable();

            //creat object of stream reader and read csv file
            StreamReader objsreader = new StreamReader(path);
            //declare a string variable to Read each line
            //if first row contain header create header else not
            //continue upto last row
            var header = objsreader.ReadLine().Split(splitChar);

            if (isFirstRowHeader)
            {
                foreach (var item in header)
                {
                    // Named columns are double-typed, and surrounding spaces are trimmed from
                    // their names.
                    dt.Columns.Add(new DataColumn(item.Trim(), typeof(double)));
                }
            }
            else
            {
                // Unnamed columns are string-typed, so the parsed doubles below are stored as
                // text.
                foreach (var item in header)
                {
                    dt.Columns.Add();
                }
                objsreader.Close();
                objsreader = new StreamReader(path);
            }

            while (!objsreader.EndOfStream)
            {
                string splitString = splitChar.ToString();
                // The separator is used as a regular expression pattern; the default tab matches
                // only itself.
                string[] fields = Regex.Split(objsreader.ReadLine(), splitString);
                DataRow dr = dt.NewRow();

                object[] arr = new object[header.Length];
                for (int i = 0; i < header.Length; i++)
                {
                    double value = 0.0;
                    // A field that fails to parse, including an empty one, leaves null in the
                    // array, which the row stores as DBNull.
                    if (Double.TryParse(fields[i], out value)) arr[i] = value;
                }
                dr.ItemArray = arr;

                dt.Rows.Add(dr);
            }
            objsreader.Close();
            return dt;
        }

        public static void ExportToCSV(string path, System.Data.DataTable table, string splitString = "\t", bool usingUnicode = true)
        {
            // The last four characters are checked, so "data.csv" is kept and "data" becomes
            // "data.csv".
            if (!path.Substring(path.Length - 4, 4).Contains(".csv"))
            {
                path += ".csv";
            }

            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(path)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                }

                StreamWriter sw;
                if (usingUnicode)
                {
                    // Encoding.Unicode writes UTF-16 with a byte-order mark, and the false
                    // argument overwrites any existing file instead of appending.
                    sw = new StreamWriter(path, false, System.Text.Encoding.Unicode);
                }
                else
                {
                    sw = new StreamWriter(path, false);
                }

                string headerString = "";
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    // The separator goes between names only, not after the last one.
                    headerString += table.Columns[i].ColumnName + (i != (table.Columns.Count - 1) ? splitString : "");
                }
                //컬럼 이름을 먼저 써준다.
                sw.WriteLine(headerString);

                string oneRecord;

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    oneRecord = "";
                    for (int j = 0; j < table.Columns.Count; j++)
                    {
                        oneRecord = oneRecord + table.Rows[i][j].ToString() + splitString;
                    }
                    sw.WriteLine(oneRecord);
                }
                sw.Close();
            }
            catch (Exception ex)
            {
                ShowError(string.Format("fail to save csv file.\n{0}", ex.Message));
            }
        }

        public static void ExportToCSVAdd(string path, System.Data.DataTable table)
        {
            if (!path.Substring(path.Length - 4, 4).Contains(".csv"))
            {
                path += ".csv";
            }

            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(path)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                }

                // An existing file is opened for appending and gets rows only; the header is
                // written only when the file is created here.
                bool fileExists = File.Exists(path);

                StreamWriter sw = new StreamWriter(path, fileExists, System.Text.Encoding.Unicode);

                //이름써줘보자.
                if (!fileExists)
                {
                    string headerString = "";
                    for (int i = 0; i < table.Columns.Count; i++)
                    {
                        // Header names are separated by a space and a tab, while data fields below
                        // are followed by a tab alone.
                        headerString += table.Columns[i].ColumnName + (i != (table.Columns.Count - 1) ? " \t" : "");
                    }
                    //컬럼 이름을 먼저 써준다.
                    sw.WriteLine(headerString);
                }

                string oneRecord;

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    oneRecord = "";
                    for (int j = 0; j < table.Columns.Count; j++)
                    {
                        oneRecord = oneRecord + table.Rows[i][j].ToString() + "\t";
                    }
                    sw.WriteLine(oneRecord);
                }
                sw.Close();
            }
            catch (Exception ex)
            {
                ShowError(string.Format("fail to save csv file Add.\n{0}", ex.Message));
            }
        }

        /// <summary>
        /// strItem is written as the first line of a new file only, and strData is appended as one
        /// line on every call.
        /// </summary>
        public static void AppendStringInCSV(string path, string strItem, string strData, bool useCellTracker = true)
        {
            if (!path.Substring(path.Length - 4, 4).Contains(".csv"))
            {
                path += ".csv";
            }

            try
            {
                bool newFile = false;
                if (!File.Exists(path))
                {
                    newFile = true;
                    // The directory is created only when the file is missing, and CreateDirectory
                    // does nothing for a directory that already exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                }

                // FileMode.Append creates a missing file and otherwise positions writing at its
                // end.
                FileStream fs = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                // The writer emits the UTF-16 byte-order mark only when the stream starts at
                // position zero, so appends to an existing file do not insert another one.
                StreamWriter sw = new StreamWriter(fs, Encoding.Unicode);
                if (newFile)
                {
                    sw.WriteLine(strItem);
                }
                sw.WriteLine(strData);
                sw.Flush();
                sw.Close();
                fs.Close();
            }
            catch (Exception ex)
            {
                ShowError(string.Format("fail to save csv file.\n{0}", ex.Message));
            }
        }
    }
}
