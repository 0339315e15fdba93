/*
 * Hosts the test-sequence view; the constructor loads the XAML content, then makes the supplied
 * view model the data context for its bindings.
 */
using Aurora;
using Aurora.Api;
using Aurora.View;
using System.Windows.Controls;

namespace WeldingCommon.Views
{
    public partial class UCTestSequence : UserControl
    {
        private UCTestSequenceViewModel _ViewModel;

        public UCTestSequence(UCTestSequenceViewModel viewModel)
        {
            this.InitializeComponent();

            _ViewModel = viewModel;
            this.DataContext = _ViewModel;
        }
    }
}
