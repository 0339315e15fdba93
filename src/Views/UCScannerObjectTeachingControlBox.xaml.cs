/*
 * Code-behind for a user control that only loads its XAML layout and has no state or logic of its
 * own.
 */
using Aurora;
using System.Windows.Controls;
using WeldingCommon.Views;

namespace WeldingCommon.Views
{
    /// <summary>
    /// UCScannerObjectTeachingControlBox.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCScannerObjectTeachingControlBox : UserControl
    {
        public UCScannerObjectTeachingControlBox()
        {
            InitializeComponent();
        }
    }
}
