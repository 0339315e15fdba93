using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;

namespace WeldingCommon.Recipes
{
    /// <summary>
    /// One recorded recipe change: when, which recipe part, and what changed.
    /// </summary>
    public class RecipeHistory
    {
        public DateTime Time { get; set; }
        public string RecipeName { get; set; }
        public string ChangedItem { get; set; }
    }

    /// <summary>
    /// The recipe change history, kept in the module's data store (DB.Dao's folder) as one
    /// tab-separated file a day under RecipeHistory.
    /// </summary>
    public class RecipeChangeHistoryHandler
    {
        private const string TimeFormat = "yyyy-MM-dd HH:mm:ss.fff";
        private readonly object _lock = new object();

        private static string Folder()
        {
            if (GUI.Program.dao == null)
                GUI.Program.dao = new DB.Dao();
            if (!GUI.Program.dao.IsOpened)
                GUI.Program.dao.Initialize();
            string folder = Path.Combine(GUI.Program.dao.DataPath, "RecipeHistory");
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static string FileOf(string folder, DateTime day) => Path.Combine(folder, $"RecipeHistory_{day:yyyyMMdd}.txt");

        private static string Clean(string text) => (text ?? "").Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');

        /// <summary>
        /// Records each changed item (its text) under recipeName, stamped now.
        /// </summary>
        public void AppendChangedItem(string recipeName, IEnumerable<object> changedItems)
        {
            DateTime now = DateTime.Now;
            var lines = new List<string>();
            foreach (object item in changedItems)
                lines.Add(string.Join("\t", now.ToString(TimeFormat, CultureInfo.InvariantCulture), Clean(recipeName), Clean(item?.ToString())));
            lock (_lock)
                File.AppendAllLines(FileOf(Folder(), now), lines);
        }

        /// <summary>
        /// The changes recorded from the start date to the end date, both days included, oldest first.
        /// </summary>
        public ObservableCollection<RecipeHistory> FromStartToEndHistory(DateTime start, DateTime end)
        {
            var histories = new ObservableCollection<RecipeHistory>();
            string folder = Folder();
            lock (_lock)
            {
                for (DateTime day = start.Date; day <= end.Date; day = day.AddDays(1))
                {
                    string file = FileOf(folder, day);
                    if (!File.Exists(file))
                        continue;
                    foreach (string line in File.ReadAllLines(file))
                    {
                        string[] parts = line.Split('\t');
                        if (parts.Length < 3 || !DateTime.TryParseExact(parts[0], TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime time))
                            continue;
                        histories.Add(new RecipeHistory { Time = time, RecipeName = parts[1], ChangedItem = parts[2] });
                    }
                }
            }
            return histories;
        }
    }
}
