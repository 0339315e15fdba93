/*
 * Hosts the single-axis status panel. Its view model is built from the environment only when
 * SetDataContext runs, so the control has no data context before that call.
 */
using Aurora;
using System.Windows;
using System.Windows.Controls;

namespace WeldingCommon.Views
{
    public partial class UCSingleAxisStatus : UserControl
    {
        private UCSingleAxisStatusViewModel _ViewModel;
        public UCSingleAxisStatus()
        {
            InitializeComponent();
        }
        public void SetDataContext(IAuroraEnvironment aurora)
        {
            _ViewModel = new UCSingleAxisStatusViewModel(aurora);
            this.DataContext = _ViewModel;
        }
    }
}
