/*
 * View model for the scout field window. It picks a background image, loads the grid of field
 * cells from the main page and derives the grid's row and column counts. On save it writes the
 * cells into the Cam0 camera configuration and persists it. The constructor reads the camera
 * config first, because the fallback image size depends on it. PerformCmdSave ends by raising
 * RequestClose so the window shuts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Aurora;
using Aurora.Api;
using Aurora.View;
using Hermes.Functional;
using VisionCommon;
using VisionCommonUI;
using VisionCommonUI.Resources;
using WeldingCommon.Utils;
using DB;
using LASA;

namespace WeldingCommon.Views
{
    public class WDSelectScoutFieldViewModel : NotifyPropertyChangedBase
    {
        #region FieldScanParam
        public ImageSource BackgroundImage { get; set; }

        public List<ChildBufRowCol> FieldScanParamList { get; set; }

        private int _RowCount;

        public int RowCount
        {
            get { return _RowCount; }
            set { SetProperty(ref _RowCount, value); }
        }

        private int _ColumnCount;

        public int ColumnCount
        {
            get { return _ColumnCount; }
            set { SetProperty(ref _ColumnCount, value); }
        }

        #endregion

        private CamConfig _CamConfig;

        #region Delegate for closing the view
        /// <summary>
        /// Delegate for closing the view
        /// </summary>
        public delegate void RequestCloseEventHandler();

        /// <summary>
        /// Event inviking the delegate
        /// </summary>
        public event RequestCloseEventHandler RequestClose;
        #endregion

        #region constructor
        public WDSelectScoutFieldViewModel(IAuroraEnvironment aurora)
        {
            _CamConfig = aurora.DeviceManager.GetDeviceConfig(eCamId.Cam0.ToString()) as CamConfig;
            SetBackgroundImage(aurora);
            LoadFieldScanParams();
        }

        #endregion

        #region private function
        private void SetBackgroundImage(IAuroraEnvironment aurora)
        {
            string fieldImageFile = "D:\\TELVINIXConfig\\TELVINIX_PrismaticScanner\\_vision\\FieldScanImage\\Default\\DefaultFieldScanImage.Jpeg";
            // The recipe value ScannerFieldImageFile, when present, replaces the built-in default
            // path.
            string imageFile = LASARecipeHelper.GetValue("ScannerFieldImageFile", fieldImageFile).ToString();
            if (System.IO.File.Exists(imageFile))
            {
                BackgroundImage = new BitmapImage(new Uri(imageFile));
            }
            else
            {
                // The fallback is a 1-bit image sized from the camera image size times its ratios;
                // a newly created byte array is all zero.
                int width = (int)(_CamConfig.ImageSize.Width * _CamConfig.ImageSizeRatioX);
                int height = (int)(_CamConfig.ImageSize.Height * _CamConfig.ImageSizeRatioY);
                // Indexed1 packs 8 pixels per byte, so each row rounds up; a width of 1001 gives a
                // stride of 126.
                int stride = (width + 7) / 8;
                byte[] pixels = new byte[height * stride];
                pixels.ForEach(pixel => { pixel = 0; }); // black image
                var binary = BitmapSource.Create(
                    pixelWidth: width,
                    pixelHeight: height,
                    dpiX: 96,
                    dpiY: 96,
                    pixelFormat: PixelFormats.Indexed1,
                    palette: new BitmapPalette(new List<Color> { Colors.Black }),
                    pixels: pixels,
                    stride: stride);
                BackgroundImage = binary;
            }
            
        }
        private void LoadFieldScanParams()
        {
            FieldScanParamList = CommonHelper.GetMainPage().LoadScoutField();
            // Counts are the highest index plus one, so column indices 0 to 4 give 5 columns.
            // Enumerable.Max throws on an empty list, so at least one cell is required.
            ColumnCount = FieldScanParamList.Max(x => x.ColIdx) + 1;
            RowCount = FieldScanParamList.Max(y => y.RowIdx) + 1;
        }
        #endregion

        #region PerformCommand
        public void PerformCmdSave()
        {
            var camConfig = VisionEnv.AuroraEnv.DeviceManager.GetDeviceConfig(eCamId.Cam0.ToString()) as CamConfig;
            // The config is read through VisionEnv.AuroraEnv, and it receives a new list of
            // Clone() results rather than FieldScanParamList itself.
            camConfig.ChildImage.ChildBufRowCols = FieldScanParamList.ConvertAll(o => o.Clone() as ChildBufRowCol);

            // The main page gets the same list that was stored in the config, and only then is the
            // Cam0 config saved and confirmed.
            CommonHelper.GetMainPage().UpdateScoutField(camConfig.ChildImage.ChildBufRowCols);
            VisionEnv.AuroraEnv.DeviceManager.SaveDeviceConfig(eCamId.Cam0.ToString());
            MessageBoxUtil.ShowMessageBoxOk(StrTokens.MSG_O_SaveCompleted);
            RequestClose?.Invoke();
        }

        #endregion
    }
}
