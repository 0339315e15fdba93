/*
 * Uses a model editor view model supplied by the caller instead of creating its own, binds it as
 * the data context, and immediately calls OnModelChanged with no name, so it reloads from the
 * activated model if one exists.
 */
using System.Windows;
using System.Windows.Controls;

namespace WeldingCommon.Views
{
    /// <summary>
    /// UCTeachingRunEditor.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCTeachingRunEditor : UserControl
    {
        private readonly UCModelEditorViewModel _ViewModel;
        public UCTeachingRunEditor(UCModelEditorViewModel viewModel)
        {
            InitializeComponent();
            _ViewModel = viewModel;
            DataContext = _ViewModel;
            _ViewModel.OnModelChanged();
        }
    }
}
