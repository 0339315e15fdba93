using Aurora;
using Aurora.Api.Manager;
using Aurora.View;
using AuroraIO;
using AuroraLBAD;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace WeldingCommon.Views
{
    /// <summary>
    /// UCLBADDevice.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCLBADDevice : UserControl
    {

        UCLBADDeviceViewModel UCViewModel;


        /// <summary>
        /// lbadDeviceId must name the LBAD device and ioDeviceId the IO device; a wrong type comes back
        /// as null from the view model's "as" casts.
        /// </summary>
        public UCLBADDevice(IAuroraEnvironment aurora , string lbadDeviceId , string ioDeviceId)
        {
            InitializeComponent();

            UCViewModel = new UCLBADDeviceViewModel(aurora, lbadDeviceId , ioDeviceId);
            
            DataContext = UCViewModel;
        }
        /// <summary>
        /// A cleared selection gives index -1, which UpdateLBADResultDetailData treats as out of
        /// range and answers by zeroing every detail field.
        /// </summary>
        private void datagrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int nSelcetedIndex = datagrid.SelectedIndex;

            UCViewModel.UpdateLBADResultDetailData(nSelcetedIndex);
        }

        /// <summary>
        /// A double-click toggles the selected digital output after confirmation.
        /// </summary>
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            UCViewModel.SetBit();
        }


    }
}
