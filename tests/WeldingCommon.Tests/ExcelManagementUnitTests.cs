/*
 * The static helpers of ExcelManagementUnit are checked here: recognising workbook files by their
 * contents, writing a DataTable to an .xlsx workbook read back with ClosedXML, and reading and
 * writing tab- or comma-separated text. Each test writes into its own GUID-named temp folder.
 * Shared helpers build a two-column, two-row table and check it after a round trip, and
 * AssertClosed shows that an import leaves no handle open.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using ClosedXML.Excel;
using WeldingCommon.Utils;
using Xunit;

namespace WeldingCommon.Tests
{
    public class ExcelManagementUnitTests
    {
        private static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "wc-excel-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Every value is a string, so the text round trips can compare the cells exactly.
        /// </summary>
        private static DataTable Sample()
        {
            var table = new DataTable();
            table.Columns.Add("Name");
            table.Columns.Add("Power");
            table.Rows.Add("center", "12.5");
            table.Rows.Add("ring", "30");
            return table;
        }

        private static void AssertSample(DataTable back)
        {
            Assert.Equal(new[] { "Name", "Power" }, back.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(2, back.Rows.Count);
            Assert.Equal("ring", back.Rows[1][0].ToString());
            Assert.Equal("30", back.Rows[1][1].ToString());
        }

        // The file can be written again once the import has returned: no reader is left open on it.
        private static void AssertClosed(string path)
        {
            // Opening with FileShare.None throws an IOException if any other handle is still open
            // on the file.
            using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
        }

        [Fact]
        public void ExcelFileType_TellsOldAndNewWorkbooksFromOtherFiles()
        {
            string dir = NewDir();
            string old = Path.Combine(dir, "old.xls"), zip = Path.Combine(dir, "new.xlsx"), text = Path.Combine(dir, "t.xls");
            // The result follows the file's first bytes, not its extension: a text file named .xls
            // returns -1.
            File.WriteAllBytes(old, new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 });
            File.WriteAllBytes(zip, new byte[] { 0x50, 0x4B, 0x03, 0x04, 0x14, 0x00 });
            File.WriteAllText(text, "PK");

            Assert.Equal(0, ExcelManagementUnit.ExcelFileType(old));
            Assert.Equal(1, ExcelManagementUnit.ExcelFileType(zip));
            Assert.Equal(-1, ExcelManagementUnit.ExcelFileType(text));
            // Another handle holds the file open for writing and shares reads only, yet the check
            // still succeeds, so the method reads it with a share mode that allows another writer.
            using (new FileStream(old, FileMode.Open, FileAccess.ReadWrite, FileShare.Read)) // open in another program
                Assert.Equal(0, ExcelManagementUnit.ExcelFileType(old));
        }

        // ImportFromExcel is not run here: it reads the sheet, then hands each object to Marshal.ReleaseComObject,
        // which takes real COM objects only, and the Excel stand-in's are managed.
        [Fact]
        public void ExportToExcel_WritesHeaderAndRowsIntoAWorkbook()
        {
            // The folder sub does not exist yet and the path has no extension; the export creates
            // the folder and adds .xlsx.
            string path = Path.Combine(NewDir(), "sub", "table");

            ExcelManagementUnit.ExportToExcel(path, Sample());

            Assert.Equal(1, ExcelManagementUnit.ExcelFileType(path + ".xlsx"));
            using (var book = new XLWorkbook(path + ".xlsx"))
            {
                IXLWorksheet sheet = book.Worksheet(1);
                Assert.Equal(new[] { "Name", "Power" }, new[] { sheet.Cell(1, 1).GetString(), sheet.Cell(1, 2).GetString() });
                // Row 1 is the header, so the second data row is sheet row 3, the last one used.
                Assert.Equal(new[] { "ring", "30" }, new[] { sheet.Cell(3, 1).GetString(), sheet.Cell(3, 2).GetString() });
                Assert.Equal(3, sheet.LastRowUsed().RowNumber());
            }
        }

        [Fact]
        public void ImportFromCsv_ReadsTabSeparatedStrings_WithOrWithoutHeader()
        {
            string path = Path.Combine(NewDir(), "t.txt");
            // ImportFromCsv splits on tabs, so the test file is tab-separated.
            File.WriteAllLines(path, new[] { "Name\tPower", "center\t12.5", "ring\t30" });

            AssertSample(ExcelManagementUnit.ImportFromCsv(path));
            // Without a header the first line becomes data: three rows, with Name as the first
            // value.
            DataTable plain = ExcelManagementUnit.ImportFromCsv(path, false);

            Assert.Equal(3, plain.Rows.Count);
            Assert.Equal("Name", plain.Rows[0][0]);
            AssertClosed(path);
        }

        [Fact]
        public void ImportDataFromCsv_ReadsNumbers_WithOrWithoutHeader()
        {
            string path = Path.Combine(NewDir(), "cal.csv");
            File.WriteAllLines(path, new[] { "Percent,Watt", "0,0", "50,1000.5" });

            // With a header the values are parsed as doubles, as the column type shows.
            DataTable withHeader = ExcelManagementUnit.ImportDataFromCsv(path, true, ',');
            AssertClosed(path);
            DataTable noHeader = ExcelManagementUnit.ImportDataFromCsv(path, false, ',');
            AssertClosed(path);

            Assert.Equal("Watt", withHeader.Columns[1].ColumnName);
            Assert.Equal(typeof(double), withHeader.Columns[1].DataType);
            Assert.Equal(1000.5, (double)withHeader.Rows[1][1]);
            Assert.Equal(3, noHeader.Rows.Count);
            // Without a header the first line is data: its text Percent comes back as DBNull,
            // while 50 comes back as the string "50", not a double.
            Assert.Equal(DBNull.Value, noHeader.Rows[0][0]);
            Assert.Equal("50", noHeader.Rows[2][0]);
        }

        [Fact]
        public void ExportToCSV_WritesHeaderAndRowsThatImportFromCsvReadsBack()
        {
            string path = Path.Combine(NewDir(), "out");

            // The path has no extension, so ExportToCSV adds .csv; its tab-separated output is
            // what ImportFromCsv reads.
            ExcelManagementUnit.ExportToCSV(path, Sample());

            AssertSample(ExcelManagementUnit.ImportFromCsv(path + ".csv"));
        }

        [Fact]
        public void ExportToCSVAdd_WritesHeaderOnceAndAppendsRows()
        {
            string path = Path.Combine(NewDir(), "add.csv");

            ExcelManagementUnit.ExportToCSVAdd(path, Sample());
            // The second call finds the file and appends only its rows, giving four rows under one
            // header.
            ExcelManagementUnit.ExportToCSVAdd(path, Sample());

            // The header's separators are a space plus tab: ImportFromCsv keeps the space, ImportDataFromCsv trims it.
            DataTable back = ExcelManagementUnit.ImportFromCsv(path);
            Assert.Equal(new[] { "Name ", "Power" }, back.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(4, back.Rows.Count);
            Assert.Equal("30", back.Rows[3][1]);
        }

        [Fact]
        public void AppendStringInCSV_WritesHeaderOnceThenAppendsLines()
        {
            string path = Path.Combine(NewDir(), "report", "cells");

            // The extension is added and the missing report folder created; the header is written
            // only while the file is new.
            ExcelManagementUnit.AppendStringInCSV(path, "Cell,Judge", "C1,OK");
            ExcelManagementUnit.AppendStringInCSV(path, "Cell,Judge", "C2,NG");

            // The lines are read as UTF-16 (Encoding.Unicode), the encoding the method writes.
            Assert.Equal(new[] { "Cell,Judge", "C1,OK", "C2,NG" }, File.ReadAllLines(path + ".csv", Encoding.Unicode));
        }
    }
}
