/*
 * Creates the jog view model in SetDataContext, hands it the panel control from the XAML, and
 * applies the panel's speed presets. The panel must be assigned first, because
 * InitJogUnitPanelProperties returns early while it is null.
 */
using Aurora;
using System.Windows;
using System.Windows.Controls;

namespace WeldingCommon.Views
{
    /// <summary>
    /// UCSingleAxisJog.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCSingleAxisJog : UserControl
    {
        private UCSingleAxisJogViewModel _ViewModel;

        public UCSingleAxisJog()
        {
            InitializeComponent();

        }

        public void SetDataContext(IAuroraEnvironment aurora)
        {
            _ViewModel = new UCSingleAxisJogViewModel(aurora);
            this.DataContext = _ViewModel;

            _ViewModel.JogUnitPanel = cJogUnitPanel;
            _ViewModel.InitJogUnitPanelProperties();
        }
    }
}
