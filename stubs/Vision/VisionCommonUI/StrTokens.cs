// Stand-in for the vision framework's UI strings and message box (VisionCommonUI.Resources.StrTokens,
// VisionCommonUI.MessageBoxUtil): the host registers the token type as a language resource.
namespace VisionCommonUI.Resources
{
    public static partial class StrTokens
    {
        public static string MSG_E_NoMilLicense => "No valid MIL license.";
        public static string MSG_E_DigitizerInitError => "Digitizer initialization failed.";
        public static string MSG_E_ImageSizeSettingError => "Image size setting failed.";
        public static string MSG_E_ImageNotAllocated => "Image buffers not allocated.";
        public static string MSG_E_ExposureTimeSettingError => "Exposure time setting failed.";
        public static string MSG_E_TriggerSettingError => "Trigger setting failed.";
        public static string MSG_E_SomethingNotAllocated => "{0} is not allocated.";
    }
}

namespace VisionCommonUI
{
    public static partial class MessageBoxUtil
    {
        /// <summary>Logs the error and shows it in a WPF message box where WPF runs.</summary>
        public static void ShowMessageBoxError(string message)
        {
            new Aurora.Api.Logger(nameof(MessageBoxUtil)).E(message);
            try { Show(message); }
            catch (System.IO.FileNotFoundException) { }
        }

        private static void Show(string message)
        {
            if (System.Windows.Application.Current != null)
                System.Windows.MessageBox.Show(message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }
}
