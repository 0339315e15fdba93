using System;
using System.Configuration;
using System.IO;

namespace DB
{
    /// <summary>
    /// The module's data store: the data folder named by the DATA_PATH app setting (or "Data"
    /// next to the program), opened by Initialize.
    /// </summary>
    public class Dao
    {
        public string DataPath { get; private set; }

        public bool IsOpened { get; private set; }

        public Dao()
        {
        }

        public void Initialize()
        {
            DataPath = ConfigurationManager.AppSettings.Get("DATA_PATH");
            if (string.IsNullOrEmpty(DataPath))
                DataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
            Directory.CreateDirectory(DataPath);
            IsOpened = true;
        }
    }
}
