/*
 * Writes lists of objects, single objects and DataTable contents to comma-separated text files,
 * and reads such files back into typed lists or DataTables. Every writer follows the same steps.
 * It builds or takes a path and checks whether the file exists. A missing file gets its directory
 * created, is opened empty and receives a header line first. An existing file is opened in Append
 * mode and gets data lines only. Each writer clears and reuses its own StringBuilder fields, so
 * two overlapping calls to the same method on one instance would share a builder. Failures come
 * back as false or null instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;

namespace WeldingCommon.Utils
{
    /// <summary>
    /// A shared instance is available through GetInstance, but the constructor is public, so
    /// separate instances with their own builders can also be made.
    /// </summary>
    public class CSV_Manager
    {
        /// <summary>
        /// Set on the first GetInstance call and returned by every later call.
        /// </summary>
        private static CSV_Manager _instance;

        /// <summary>
        /// Header and row builders for Save_ListToCsv, cleared at the start of each use.
        /// </summary>
        private StringBuilder _sbListToCsvHeader;
        private StringBuilder _sbListToCsvRow;

        /// <summary>
        /// Header and row builders for Save_ObjToCsv.
        /// </summary>
        private StringBuilder _sbObjToCsvHeader;
        private StringBuilder _sbObjToCsvRow;

        /// <summary>
        /// Save_DataColumnsToCsv builds its header line in the Row builder of this pair.
        /// </summary>
        private StringBuilder _sbDataColumnsToCsvHeader;
        private StringBuilder _sbDataColumnsToCsvRow;

        public static CSV_Manager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new CSV_Manager();
            }
            return _instance;
        }

        /// <summary>
        /// The save methods dereference the builder fields without null checks, so they must be
        /// created here before any call.
        /// </summary>
        public CSV_Manager()
        {
            InitStringBuilder();
        }

        /// <summary>
        /// StringBuilder는 문자열을 생성할 수 있는 효율적인 클래스이다. 문자열을 분할하여 연결할 수 있는
        /// timeformat.ToString("HH:mm:ss.fff")과 같은 여러개의 문자열을 합치는 경우에 메모리 사용 상의 이점을 가진다.
        /// 재사용성을 위해 미리 생성해 놓는다.
        /// </summary>
        private void InitStringBuilder()
        {
            _sbListToCsvHeader = new StringBuilder();
            _sbListToCsvRow = new StringBuilder();

            _sbObjToCsvHeader = new StringBuilder();
            _sbObjToCsvRow = new StringBuilder();

            _sbDataColumnsToCsvHeader = new StringBuilder();
            _sbDataColumnsToCsvRow = new StringBuilder();
        }

        /// <summary>
        /// 지정된 경로에 해당 List 데이터를 CSV 파일로 저장하는 함수
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="fullPath"></param>
        /// <param name="dataList"></param>
        /// <param name="useHeader"></param>
        /// <returns>성공 여부</returns>
        public bool Save_ListToCsv<T>(string fullPath, List<T> dataList, bool useHeader = true)
        {
            // The overload below appends ".csv", so the file name is passed without its extension.
            string dirPath = Path.GetDirectoryName(fullPath);
            // Any extension is dropped and replaced: "C:\\log\\run.txt" gives directory "C:\\log"
            // and name "run", and the overload writes "C:\\log\\run.csv".
            string fileName = Path.GetFileNameWithoutExtension(fullPath);
            return Save_ListToCsv(dirPath, fileName, dataList, useHeader);
        }

        /// <summary>
        /// 지정된 경로에 해당 List 데이터를 CSV 파일로 저장하는 함수
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dirPath"></param>
        /// <param name="fileName"></param>
        /// <param name="dataList"></param>
        /// <param name="useHeader"></param>
        /// <returns>성공 여부</returns>
        public bool Save_ListToCsv<T>(string dirPath, string fileName, List<T> dataList, bool useHeader = true)
        {
            try
            {
                // A null or empty list returns false before the file is touched, so no header-only
                // file is left behind.
                if (dataList == null || dataList.Count == 0)
                {
                    return false;
                }

                string fullPath;
                // Directory and name are joined with a backslash: "D:\\data" and "weld" give
                // "D:\\data\\weld.csv"; an empty directory gives "weld.csv" relative to the
                // working directory.
                if (string.IsNullOrEmpty(dirPath))
                {
                    fullPath = $"{fileName}.csv";
                }
                else
                {
                    fullPath = $"{dirPath}\\{fileName}.csv";
                }

                FileStream fs;
                StreamWriter sw;
                bool isCsvAlreadyExists;

                // File existence decides both the open mode and whether a header is written;
                // appended rows are not checked against the columns already in the file.
                if (File.Exists(fullPath) == false)
                {
                    // A null or empty path is the working directory, which is not created.
                    if (string.IsNullOrEmpty(dirPath) == false && Directory.Exists(dirPath) == false)
                    {
                        Directory.CreateDirectory(dirPath);
                    }
                    // FileShare.ReadWrite lets other handles keep reading or writing the file
                    // while this one is open.
                    fs = new FileStream(fullPath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
                    sw = new StreamWriter(fs);
                    sw.AutoFlush = true;
                    isCsvAlreadyExists = false;
                }
                else
                {
                    fs = new FileStream(fullPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    sw = new StreamWriter(fs);
                    sw.AutoFlush = true;
                    isCsvAlreadyExists = true;
                }

                // 해당 오브젝트의 타입을 얻음
                PropertyInfo[] properties = dataList[0].GetType().GetProperties();
                // Only a new file gets a header. A new file written with useHeader false starts
                // with a data line, which Load_ListFromCsv would then treat as the header.
                if (isCsvAlreadyExists == false)
                {
                    if (useHeader)
                    {
                        // 속성 이름들을 얻어서 이를 CSV 파일의 컬럼 헤더로 지정
                        _sbListToCsvHeader.Clear();
                        foreach (var pi in properties)
                        {
                            _sbListToCsvHeader.Append(pi.Name);
                            _sbListToCsvHeader.Append(",");
                        }
                        sw.WriteLine(_sbListToCsvHeader.ToString().TrimEnd(','));
                    }
                }

                // 실재 데이터를 CSV 파일로 저장
                foreach (T data in dataList)
                {
                    _sbListToCsvRow.Clear();
                    foreach (var pi in properties)
                    {
                        // A null property value is written as an empty field. Values are not
                        // quoted, so a value containing a comma shifts the columns that follow.
                        _sbListToCsvRow.Append(pi.GetValue(data)?.ToString());
                        _sbListToCsvRow.Append(",");
                    }
                    // TrimEnd removes every trailing comma, not only the last: values "1", null,
                    // null build "1,,," and are written as "1".
                    sw.WriteLine(_sbListToCsvRow.ToString().TrimEnd(','));
                }
                // Closing here ends the call; any exception before this point jumps to the catch,
                // which returns false.
                sw.Close();
                fs.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 지정된 경로에 해당 Object 데이터를 CSV 타입으로 저장
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dirPath"></param>
        /// <param name="filePath"></param>
        /// <param name="data"></param>
        /// <param name="useHeader"></param>
        /// <returns>성공 여부</returns>
        public bool Save_ObjToCsv<T>(string dirPath, string filePath, T data, bool useHeader = true)
        {
            // Unlike the list overloads, filePath is used exactly as given, with no ".csv" added.
            // dirPath is never joined to it and only names the directory to create.
            try
            {
                if (data == null)
                {
                    return false;
                }

                FileStream fs;
                StreamWriter sw;
                bool isCsvAlreadyExists;

                if (File.Exists(filePath) == false)
                {
                    if (string.IsNullOrEmpty(dirPath) == false && Directory.Exists(dirPath) == false)
                    {
                        Directory.CreateDirectory(dirPath);
                    }
                    fs = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
                    isCsvAlreadyExists = false;
                }
                else
                {
                    fs = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    isCsvAlreadyExists = true;
                }
                // One writer setup serves both branches, since only the FileStream mode differs.
                sw = new StreamWriter(fs);
                sw.AutoFlush = true;

                // 해당 오브젝트의 타입을 얻음
                PropertyInfo[] properties = data.GetType().GetProperties();
                if (isCsvAlreadyExists == false)
                {
                    if (useHeader)
                    {
                        // 속성 이름들을 얻어서 이를 CSV 파일의 컬럼 헤더로 지정
                        _sbObjToCsvHeader.Clear();
                        foreach (var pi in properties)
                        {
                            _sbObjToCsvHeader.Append(pi.Name);
                            _sbObjToCsvHeader.Append(",");
                        }
                        sw.WriteLine(_sbObjToCsvHeader.ToString().TrimEnd(','));
                    }
                }

                // Each call writes exactly one data line, so calling repeatedly for the same file
                // grows it one row at a time under a single header.
                _sbObjToCsvRow.Clear();
                foreach (var pi in properties)
                {
                    _sbObjToCsvRow.Append(pi.GetValue(data)?.ToString());
                    _sbObjToCsvRow.Append(",");
                }
                sw.WriteLine(_sbObjToCsvRow.ToString().TrimEnd(','));
                sw.Close();
                fs.Close();
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
            }
        }

        /// <summary>
        /// CSV 파일로부터 List 데이터를 읽어옴
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filePath"></param>
        /// <returns>CSV 파일로부터 읽은 List 리스트</returns>
        public List<T> Load_ListFromCsv<T>(string filePath) where T : class
        {
            // A missing file gives null rather than an empty list.
            if (File.Exists(filePath) == false)
            {
                return null;
            }

            try
            {
                string[] lines = File.ReadAllLines(filePath);
                // A file with no lines or only a header line also returns null.
                if (lines.Length < 2)
                {
                    return null;
                }

                // CSV의 헤더로부터 프로퍼티의 이름들을 구함
                List<T> dataList = new List<T>();
                string[] header = lines[0].Split(',');
                int nProperties = header.Length;
                // A header written with a trailing comma splits into an empty last name:
                // "Id,Name," gives three parts, and nProperties drops to 2.
                if (header[nProperties - 1] == string.Empty)
                {
                    nProperties--;
                }

                // CSV 파일의 라인들을 모두 읽어서, 객체에 할당
                for (int linenum = 1; linenum < lines.Length; linenum++)
                {
                    string[] line = lines[linenum].Split(',');
                    // Activator.CreateInstance needs a public parameterless constructor; without
                    // one the exception is caught and the whole load returns null.
                    dynamic data = Activator.CreateInstance(typeof(T));
                    // 모든 프로퍼티를 돌면서 CSV로부터 읽어온 값을 할당
                    for (int i = 0; i < nProperties; i++)
                    {
                        // A header name with no matching public property gives null here, and the
                        // dereference below throws, so the load returns null.
                        PropertyInfo pi = data.GetType().GetProperty(header[i]);
                        if (pi.CanWrite)
                        {
                            // Convert.ChangeType parses the text into the property type. An empty
                            // field for a numeric property, or a line with fewer fields than the
                            // header, throws, and no partial list is returned.
                            pi.SetValue(data, Convert.ChangeType(line[i], pi.PropertyType));
                        }
                    }
                    dataList.Add(data);
                }
                return dataList;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes only a header line from the column names, and only when the file is new. For an
        /// existing file nothing is written but true is returned. Save_DataRowToCsv then appends
        /// the data lines.
        /// </summary>
        public bool Save_DataColumnsToCsv(string dirPath, string fileName, DataColumnCollection dataCols)
        {
            try
            {
                if (dataCols == null || dataCols.Count == 0)
                {
                    return false;
                }

                string fullPath;
                if (string.IsNullOrEmpty(dirPath))
                {
                    fullPath = $"{fileName}.csv";
                }
                else
                {
                    fullPath = $"{dirPath}\\{fileName}.csv";
                }

                FileStream fs;
                StreamWriter sw;
                bool isCsvAlreadyExists;
                if (File.Exists(fullPath) == false)
                {
                    if (string.IsNullOrEmpty(dirPath) == false && Directory.Exists(dirPath) == false)
                    {
                        Directory.CreateDirectory(dirPath);
                    }
                    fs = new FileStream(fullPath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
                    isCsvAlreadyExists = false;
                }
                else
                {
                    fs = new FileStream(fullPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    isCsvAlreadyExists = true;
                }

                sw = new StreamWriter(fs);
                sw.AutoFlush = true;

                if (isCsvAlreadyExists == false)
                {
                    _sbDataColumnsToCsvRow.Clear();
                    foreach (DataColumn val in dataCols)
                    {
                        _sbDataColumnsToCsvRow.Append(val.ColumnName);
                        _sbDataColumnsToCsvRow.Append(",");
                    }
                    sw.WriteLine(_sbDataColumnsToCsvRow.ToString().TrimEnd(','));
                }

                sw.Close();
                fs.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Appends one row to a file that must already exist, so the header has to come first from
        /// Save_DataColumnsToCsv or Save_DataTableToCsv.
        /// </summary>
        public bool Save_DataRowToCsv(string dirPath, string fileName, DataRow dataRow)
        {
            try
            {
                if (dataRow == null)
                {
                    return false;
                }

                string fullPath;
                if (string.IsNullOrEmpty(dirPath))
                {
                    fullPath = $"{fileName}.csv";
                }
                else
                {
                    fullPath = $"{dirPath}\\{fileName}.csv";
                }

                if (File.Exists(fullPath) == false)
                {
                    return false;
                }

                FileStream fs = new FileStream(fullPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                StreamWriter sw = new StreamWriter(fs);
                sw.AutoFlush = true;

                // string.Join calls ToString on each item, so a DBNull value becomes an empty
                // field between commas.
                string strText = string.Join(",", dataRow.ItemArray);
                sw.WriteLine(strText);

                sw.Close();
                fs.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool Save_DataTableToCsv(string fullPath, DataTable dataTable)
        {
            string dirPath = Path.GetDirectoryName(fullPath);
            string fileName = Path.GetFileNameWithoutExtension(fullPath);
            // Same path split as the list overload: any extension is replaced with ".csv".
            return Save_DataTableToCsv(dirPath, fileName, dataTable);
        }

        public bool Save_DataTableToCsv(string dirPath, string fileName, DataTable dataTable)
        {
            try
            {
                // A table with no rows returns false, so this method never leaves a header-only
                // file.
                if (dataTable == null || dataTable.Columns.Count == 0 || dataTable.Rows.Count == 0)
                {
                    return false;
                }

                string fullPath;
                if (string.IsNullOrEmpty(dirPath))
                {
                    fullPath = $"{fileName}.csv";
                }
                else
                {
                    fullPath = $"{dirPath}\\{fileName}.csv";
                }

                FileStream fs;
                StreamWriter sw;
                bool isCsvAlreadyExists;
                if (File.Exists(fullPath) == false)
                {
                    if (string.IsNullOrEmpty(dirPath) == false && Directory.Exists(dirPath) == false)
                    {
                        Directory.CreateDirectory(dirPath);
                    }
                    fs = new FileStream(fullPath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
                    sw = new StreamWriter(fs);
                    sw.AutoFlush = true;
                    isCsvAlreadyExists = false;
                }
                else
                {
                    fs = new FileStream(fullPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    sw = new StreamWriter(fs);
                    sw.AutoFlush = true;
                    isCsvAlreadyExists = true;
                }
                if (isCsvAlreadyExists == false)
                {
                    // The header is built by string concatenation here rather than through a
                    // reused builder.
                    string columnHeaders = string.Empty;
                    foreach (DataColumn dc in dataTable.Columns)
                    {
                        columnHeaders += $"{dc.ColumnName},";
                    }
                    columnHeaders = columnHeaders.TrimEnd(',');
                    sw.WriteLine(columnHeaders);
                }

                foreach (DataRow dr in dataTable.Rows)
                {
                    string strText = string.Join(",", dr.ItemArray);
                    sw.WriteLine(strText);
                }

                sw.Close();
                fs.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        private string[] WriteSafeReadAllLines(String path)
        {
            // FileShare.ReadWrite lets this open succeed while the save methods still hold the
            // file for writing; File.ReadAllLines, as used by Load_ListFromCsv, only shares read
            // access.
            using (var csv = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var sr = new StreamReader(csv))
            {
                List<string> file = new List<string>();
                while (!sr.EndOfStream)
                {
                    file.Add(sr.ReadLine());
                    // The pause is per line, so a file of 1,000 lines takes at least five seconds
                    // to read.
                    System.Threading.Thread.Sleep(5);
                }

                return file.ToArray();
            }
        }

        /// <summary>
        /// Column types are fixed by name: a header named "Time" becomes a DateTime column and
        /// every other header a double column.
        /// </summary>
        internal DataTable Load_DataTableFromCsv(string filePath)
        {
            if (File.Exists(filePath) == false)
            {
                return null;
            }

            try
            {
                string[] lines = WriteSafeReadAllLines(filePath);
                if (lines.Length < 2)
                {
                    return null;
                }

                DataTable tb = new DataTable();
                // CSV의 헤더로부터 프로퍼티의 이름들을 구함
                string[] header = lines[0].Split(',');
                // Duplicate header names make Columns.Add throw, and the method returns null.
                foreach (string str in header)
                {
                    if (str == "Time")
                    {
                        tb.Columns.Add(str, typeof(DateTime));
                    }
                    else
                    {
                        tb.Columns.Add(str, typeof(double));
                    }
                }

                // CSV 파일의 라인들을 모두 읽어서, 객체에 할당
                for (int linenum = 1; linenum < lines.Length; linenum++)
                {
                    string[] line = lines[linenum].Split(',');
                    DataRow dr = tb.NewRow();
                    // 모든 프로퍼티를 돌면서 CSV로부터 읽어온 값을 할당
                    for (int i = 0; i < header.Length; i++)
                    {
                        // Empty fields are skipped, so those cells stay DBNull instead of failing
                        // conversion.
                        if (string.IsNullOrEmpty(line[i]) == false)
                        {
                            // The string is converted to the column's type on assignment.
                            // Non-numeric text in a double column, or a line shorter than the
                            // header, throws and makes the whole load return null.
                            dr[tb.Columns[i]] = line[i];
                        }
                    }
                    tb.Rows.Add(dr);
                }

                return tb;
            }
            catch
            {
                return null;
            }
        }
    }
}
