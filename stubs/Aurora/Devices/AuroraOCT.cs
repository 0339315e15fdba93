// Stand-in for the OCT weld-depth sensor plug-in (AuroraOCT): keeps the work-piece ids, program and remote mode it is
// given and writes the metadata it is sent to a CSV file (OCTConfig.MetadataPath, by default the scanner's
// DATA_PATH\_device\_scanner\Record\Metadata folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aurora.Api;
using AuroraDeviceCommon;

namespace AuroraOCT
{
    public class OCTConfig : IDeviceConfig
    {
        public string IPAddress { get; set; } = "127.0.0.1";
        public string MetadataPath { get; set; }
    }

    public class OCT : Device
    {
        private bool _open;

        public OCT(string deviceId, bool isSimul) : base(deviceId, isSimul) { }

        public OCTConfig Config => this.ConfigOf<OCTConfig>();
        public List<string> WorkPieceIDs { get; } = new List<string>();
        public int Program { get; private set; }
        public int RemoteControl { get; private set; }

        protected override int DoActivate(IDeviceConfig config) { _open = true; return 0; }
        protected override int DoDeactivate() { _open = false; return 0; }

        public bool GetConnected() => _open;
        public int AddWorkPieceID(string id) { WorkPieceIDs.Add(id); return 0; }
        public int SetProgram(int program) { Program = program; return 0; }
        public int GetRemoteControl() => RemoteControl;
        public int SetRemoteControl(int mode) { RemoteControl = mode; return 0; }
        public int EnterRemoteMode(int timeoutMs) { RemoteControl = 1; return _open ? 0 : -1; }

        public int SaveMetaData(List<string> layerNames, List<string> moduleNames, List<int> moduleNumbers)
        {
            string folder = string.IsNullOrEmpty(Config.MetadataPath) ? DeviceConfigExt.DataPath("_device", "_scanner", "Record", "Metadata") : Config.MetadataPath;
            Directory.CreateDirectory(folder);
            var lines = new List<string> { "Layer,Module,Number" };
            lines.AddRange(layerNames.Select((l, i) => $"{l},{moduleNames.ElementAtOrDefault(i)},{moduleNumbers.ElementAtOrDefault(i)}"));
            File.WriteAllLines(Path.Combine(folder, $"Metadata_{DateTime.Now:yyyyMMdd_HHmmss_fff}.csv"), lines);
            return 0;
        }
    }
}
