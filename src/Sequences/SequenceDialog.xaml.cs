using System.Windows;
using System.Windows.Controls;

namespace WeldingCommon.Sequences
{
    /// <summary>
    /// SequenceDialog.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SequenceDialog : Window
    {
        /// <summary>
        /// Modal-free message window that shows the given text in its single text block.
        /// </summary>
        public SequenceDialog(string message)
        {
            InitializeComponent();

            SequneceTb.Text = message;
        }
    }
}
