using System.Windows;
using System.Windows.Controls;

namespace WeldingCommon.Views
{
    /// <summary>
    /// UCInformationPanelView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCInformationPanelView : UserControl
    {


        /// <summary>
        /// Builds the visual tree from the empty XAML, so the panel has no content.
        /// </summary>
        public UCInformationPanelView()
        {
            InitializeComponent();
        }
    }
}
