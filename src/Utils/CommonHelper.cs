using GUI;

namespace WeldingCommon.Utils
{
    /// <summary>
    /// Hands out the one main page the teaching screen hosts, so sequences and view models reach its
    /// canvases and scout fields.
    /// </summary>
    public static partial class CommonHelper
    {
        private static MainPage _MainPage;

        public static void SetMainPage(MainPage mainPage)
        {
            _MainPage = mainPage;
        }

        /// <summary>
        /// Null until the teaching screen has set its page.
        /// </summary>
        public static MainPage GetMainPage()
        {
            return _MainPage;
        }
    }
}
