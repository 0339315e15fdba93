/*
 * Hosts the single-axis home panel. The view model is created only when SetDataContext receives
 * the environment, so bindings have no source before that call.
 */
using Aurora;
using System.Windows;
using System.Windows.Controls;

namespace WeldingCommon.Views
{
    /// <summary>
    /// UCSingleAxisHome.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCSingleAxisHome : UserControl
    {
        UCSingleAxisHomeViewModel _ViewModel;
        public UCSingleAxisHome()
        {
            InitializeComponent();
        }

        public void SetDataContext(IAuroraEnvironment aurora)
        {
            _ViewModel = new UCSingleAxisHomeViewModel(aurora);
            this.DataContext = _ViewModel;
        }
    }
}
