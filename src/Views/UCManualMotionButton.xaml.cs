/*
 * Hosts the manual motion button and binds it to a UCManualMotionButtonViewModel built from the
 * given environment, whose command opens the single-axis window.
 */
using Aurora;
using Aurora.Api.Manager;
using System.Windows;
using System.Windows.Controls;
using Aurora.View;
using System.Windows.Threading;

namespace WeldingCommon.Views
{
    /// <summary>
    /// UCManualMotionButton.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCManualMotionButton : UserControl
    {
        private readonly UCManualMotionButtonViewModel _ViewModel;
        public UCManualMotionButton(IAuroraEnvironment aurora)
        {
            InitializeComponent();

            _ViewModel = new UCManualMotionButtonViewModel(aurora);
            DataContext = _ViewModel;
        }
    }
}
