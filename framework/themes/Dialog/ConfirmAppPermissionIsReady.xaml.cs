using System;
using System.Windows;
using System.Windows.Controls;
using evritra.themes.generic.ViewModels;

namespace evritra.themes.generic.Dialog.Permissions
{
    /// <summary>Mask view that waits until the phone's app grants a permission.</summary>
    public partial class ConfirmAppPermissionIsReady : UserControl
    {
        public ConfirmAppPermissionIsReady()
        {
            InitializeComponent();
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            (DataContext as ConfirmAppPermissionIsReadyViewModel)?.ManualColseNotifyEvent?.Invoke();
        }
    }

    public class ConfirmAppPermissionIsReadyViewModel : ViewModelBase
    {
        public Visibility CloseButtonVisibility { get; set; }
        public Visibility CheckButtonVisibility { get; set; }
        public object ViewContent { get; set; }
        public Action ManualColseNotifyEvent { get; set; }
    }
}
