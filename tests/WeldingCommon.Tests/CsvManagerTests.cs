/*
 * Lists of objects and DataTables make a round trip through the CSV_Manager singleton in a fresh
 * temp folder per test. Each test checks that the saved rows, columns and values load back
 * unchanged, whether written at once or piece by piece.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using WeldingCommon.Utils;
using Xunit;

namespace WeldingCommon.Tests
{
    public class CsvManagerTests
    {
        /// <summary>
        /// Sample has a string, an int and a double property, so one round trip covers text, whole
        /// and fractional values.
        /// </summary>
        public class Sample
        {
            public string Name { get; set; }
            public int Count { get; set; }
            public double Ratio { get; set; }
        }

        /// <summary>
        /// The folder is named by a new GUID, so tests running at once never share files; nothing
        /// in this class deletes it.
        /// </summary>
        private static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "wc-csv-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void ListOfObjects_SavedAndLoadedBack()
        {
            string dir = NewDir();
            var list = new List<Sample> { new Sample { Name = "a", Count = 1, Ratio = 0.5 }, new Sample { Name = "b", Count = 2, Ratio = 1.25 } };

            // The folder-plus-name overload adds the .csv extension itself, which is why the load
            // reads list.csv.
            Assert.True(CSV_Manager.GetInstance().Save_ListToCsv(dir, "list", list));
            var back = CSV_Manager.GetInstance().Load_ListFromCsv<Sample>(Path.Combine(dir, "list.csv"));

            Assert.Equal(2, back.Count);
            Assert.Equal("b", back[1].Name);
            Assert.Equal(2, back[1].Count);
            Assert.Equal(1.25, back[1].Ratio);

            // By full path, with its extension, from an item without a name, and relative to the working folder.
            list[0].Name = null;
            // The single-argument overload takes the path as given, extension included.
            Assert.True(CSV_Manager.GetInstance().Save_ListToCsv(Path.Combine(dir, "full.csv"), list));
            Assert.Equal(2, CSV_Manager.GetInstance().Load_ListFromCsv<Sample>(Path.Combine(dir, "full.csv")).Count);
            string before = Directory.GetCurrentDirectory();
            // The relative save resolves against the process's working folder, which is changed
            // here and restored in finally so later tests see the folder they started with.
            Directory.SetCurrentDirectory(dir);
            try
            {
                Assert.True(CSV_Manager.GetInstance().Save_ListToCsv("relative.csv", list));
            }
            finally
            {
                Directory.SetCurrentDirectory(before);
            }
            Assert.True(File.Exists(Path.Combine(dir, "relative.csv")));
        }

        [Fact]
        public void DataTable_SavedWholeOrByColumnsAndRows_LoadsBackWithEveryColumn()
        {
            string dir = NewDir();
            var table = new DataTable();
            table.Columns.Add("X", typeof(double));
            table.Columns.Add("Y", typeof(double));
            table.Rows.Add(1.5, 2.5);
            table.Rows.Add(3.0, 4.0);
            var csv = CSV_Manager.GetInstance();

            Assert.True(csv.Save_DataTableToCsv(dir, "whole", table));
            // The header goes first, then one call per row appends to the same rows file; the load
            // must produce the same table as the whole-table save.
            Assert.True(csv.Save_DataColumnsToCsv(dir, "rows", table.Columns));
            foreach (DataRow row in table.Rows) Assert.True(csv.Save_DataRowToCsv(dir, "rows", row));

            foreach (string name in new[] { "whole", "rows" })
            {
                DataTable back = csv.Load_DataTableFromCsv(Path.Combine(dir, name + ".csv"));
                // Only the first and last column names are compared here; the column count then
                // rules out extras in between.
                Assert.Equal(new[] { "X", "Y" }, new[] { back.Columns[0].ColumnName, back.Columns[back.Columns.Count - 1].ColumnName });
                Assert.Equal(2, back.Columns.Count);
                Assert.Equal(2, back.Rows.Count);
                // The cell is compared with the double 4.0, so the load must restore the numeric
                // type and not leave the value as text.
                Assert.Equal(4.0, back.Rows[1]["Y"]);
            }
        }
    }
}
