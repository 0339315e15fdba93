using System.Windows;
using System.Windows.Controls;

namespace WeldingCommon.Views.Recipes.History
{
    /// <summary>
    /// UCRecipeChangeHistory.xaml에 대한 상호 작용 논리
    /// </summary>
    
    public partial class UCRecipeChangeHistory : UserControl
    {
        /// <summary>
        /// The control has no code-behind logic; its view model supplies all behaviour.
        /// </summary>
        public UCRecipeChangeHistory()
        {
            InitializeComponent();
        }
    };
}
