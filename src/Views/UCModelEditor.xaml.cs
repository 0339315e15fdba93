/*
 * Hosts the model editor for a view model supplied by the caller. When a factory delegate is
 * passed in, the UserControl it builds from the same view model goes into the equipment-specific
 * grid. A teaching-run editor sharing that view model is always added.
 */
using Aurora.Api.Manager;
using System.Windows;
using System.Windows.Controls;

namespace WeldingCommon.Views
{
    /// <summary>
    /// UCModelEditor.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCModelEditor : UserControl
    {
        private UCModelEditorViewModel _ViewModel = null;

        public UCModelEditor(UCModelEditorViewModel viewModel, ExternalCreateEquipmentSpecificEditor externalCreateEquipmentSpecificEditor)
        {
            InitializeComponent();

            _ViewModel = viewModel;
            this.DataContext = _ViewModel;

            // A null factory simply leaves the equipment-specific grid empty.
            if (externalCreateEquipmentSpecificEditor != null)
            {
                GridEquipmentSpecificEdit.Children.Add(externalCreateEquipmentSpecificEditor(this._ViewModel));
            }

            TeachingRunEditor = new UCTeachingRunEditor(viewModel);
            GridTeachingRunEdit.Children.Add(TeachingRunEditor);
        }

        public delegate UserControl ExternalCreateEquipmentSpecificEditor(UCModelEditorViewModel viewModel);
        /// <summary>
        /// Static slot of the same delegate type; the constructor uses only its own parameter, so
        /// this slot matters only where a caller passes it in.
        /// </summary>
        public static ExternalCreateEquipmentSpecificEditor CreateEquipmentSpecificEditor = null;

        private UCTeachingRunEditor TeachingRunEditor;
    }
}
