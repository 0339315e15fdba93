/*
 * Creates the position view model in SetDataContext, then gives it the status table control from
 * the XAML before calling InitMotorStatusTableProperties, so the table reference is in place when
 * that initialisation runs.
 */
using Aurora;
using System.Windows;
using System.Windows.Controls;

namespace WeldingCommon.Views
{
    /// <summary>
    /// UCSingleAxisPosition.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCSingleAxisPosition : UserControl
    {
        private UCSingleAxisPositionViewModel _ViewModel;
        public UCSingleAxisPosition()
        {
            InitializeComponent();

        }
        public void SetDataContext(IAuroraEnvironment aurora)
        {
            _ViewModel = new UCSingleAxisPositionViewModel(aurora);
            this.DataContext = _ViewModel;

            _ViewModel.UCMotorStatusTable = ucMotorStatusTableView;
            _ViewModel.InitMotorStatusTableProperties();
        }
    }
}
