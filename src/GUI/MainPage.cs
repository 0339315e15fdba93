using System.Collections.Generic;
using System.Windows.Forms;
using CoreUnit.Scanner.UserControl.ScannerCanvas;
using VisionCommon;

namespace GUI
{
    /// <summary>
    /// The WinForms main page of the teaching screen: it holds the teaching canvas the teaching run
    /// welds from, and the scout fields the field scan visits.
    /// </summary>
    public partial class MainPage : UserControl
    {
        private List<ChildBufRowCol> _ScoutFields;

        public MainPage()
        {
            ScannerCanvasCtrlTeaching = new ScannerCanvasUserCtrl();
        }

        public ScannerCanvasUserCtrl ScannerCanvasCtrlTeaching { get; }

        /// <summary>
        /// The scout fields of the welding camera, as FieldScanParams laid them out: read from its
        /// camera config on first call, then the page's own list.
        /// </summary>
        public List<ChildBufRowCol> LoadScoutField()
        {
            if (_ScoutFields == null)
            {
                CamConfig camConfig = VisionEnv.AuroraEnv.DeviceManager.GetDeviceConfig(eCamId.Cam0.ToString()) as CamConfig;
                _ScoutFields = camConfig.ChildImage.ChildBufRowCols;
            }
            return _ScoutFields;
        }
    }
}
