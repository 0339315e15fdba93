using CoreUnit.Scanner.UserControl;
using System.Windows.Controls;

namespace WeldingCommon.Views
{
    /// <summary>
    /// UCScannerMotion.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCScannerMotion : UserControl
    {
        /// <summary>
        /// Only loads the XAML. There is no code-behind logic.
        /// </summary>
        public UCScannerMotion()
        {
            InitializeComponent();
        }
    }
}
