/*
 * Loads the XAML layout for the laser control view. The code-behind adds no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Aurora;
using Aurora.Api;
using Aurora.View;

namespace WeldingCommon.Views
{
    /// <summary>
    /// UCScannerLaserControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCScannerLaserControl : UserControl
    {
        public UCScannerLaserControl()
        {
            InitializeComponent();
        }
    }
}
