/*
 * Opens the rescue preparation window and, once its XAML content exists, has the shared view model
 * recheck the connected devices so that its device-dependent visibility is current.
 */
using System.Windows;
using System.Windows.Controls;

namespace evritra.mivenor.service.evrirex.flash.UserControls.Windows
{
    /// <summary>
    /// RescuePreparation.xaml 的交互逻辑
    /// </summary>
    public partial class RescuePreparation : Window
    {
        public RescuePreparation()
        {
            InitializeComponent();
            UserControlsViewModel.Windows.RescuePreparationViewModel.Instance.CheckDevices();
        }
    }
}
