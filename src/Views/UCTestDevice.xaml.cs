/*
 * Hosts the device test view: it takes its view model from the caller and sets it as the data
 * context after the XAML components are initialized.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Aurora.View;


namespace WeldingCommon.Views
{
    /// <summary>
    /// UCTestDevice.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCTestDevice : UserControl
    {
        private UCTestDeviceViewModel _ViewModel;

        public UCTestDevice(UCTestDeviceViewModel viewModel)
        {
            InitializeComponent();
            _ViewModel = viewModel;
            this.DataContext = _ViewModel;
        }
    }
}
