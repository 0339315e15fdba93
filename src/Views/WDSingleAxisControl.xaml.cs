/*
 * Window that holds four single-axis views and passes the same environment to each of them through
 * SetDataContext.
 */
using Aurora;
using System.Windows;

namespace WeldingCommon.Views
{
    /// <summary>
    /// WDSingleAxisControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class WDSingleAxisControl : Window
    {
        public WDSingleAxisControl(IAuroraEnvironment aurora)
        {
            InitializeComponent();

            // These views are created by InitializeComponent, so this must run after it.
            UCSingleAxisHomeView.SetDataContext(aurora);
            UCSingleAxisStatusView.SetDataContext(aurora);
            UCSingleAxisJogView.SetDataContext(aurora);
            UCSingleAxisPositionView.SetDataContext(aurora);
        }
    }
}
