/*
 * Hosts the scanner object teaching page, building its view model from the given environment and
 * making it the data context for the page's bindings.
 */
using Aurora;
using WeldingCommon.Utils;
using System.Windows.Controls;
using System.Windows;

namespace WeldingCommon.Views
{
    /// <summary>
    /// UCScannerObjectTeaching.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCScannerObjectTeaching : UserControl
    {
        private UCScannerObjectTeachingViewModel _ViewModel;

        public UCScannerObjectTeaching(IAuroraEnvironment aurora)
        {
            InitializeComponent();

            CommonHelper.SetMainPage(MainPageView);

            // Focus is set on Loaded because an element not yet in the visual tree cannot take
            // keyboard focus.
            Loaded += (sender, e) => MainPageView.Focus();

            _ViewModel = new UCScannerObjectTeachingViewModel(aurora);
            DataContext = _ViewModel;
        }
    }
}
