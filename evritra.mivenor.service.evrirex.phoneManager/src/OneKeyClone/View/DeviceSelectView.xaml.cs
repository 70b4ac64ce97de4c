/*
 * Lets the user pick a source device in cbxFrom and a target device in cbxTo, and keeps the two
 * from sharing an index. When one box is set to the other's index, the other box moves on to its
 * next item, wrapping to 0 at the end. Choosing a source also switches the shared
 * ConnectedDeviceViewModel to that device. CloneWindow calls GetCanProcessNext before it leaves
 * this page.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using evritra.mivenor.service.evrirex.phoneManager.ViewModels ;
using evritra.mivenor.service.evrirex.phoneManager.OneKeyClone;

namespace evritra.mivenor.service.evrirex.phoneManager.OneKeyClone.View
{
    /// <summary>
    /// DeviceSelectView.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceSelectView : UserControl
    {
        public DeviceSelectView()
        {
            InitializeComponent();
        }
        public bool GetCanProcessNext()
        {
            // An index of -1 means the box has no selection.
            if (this.cbxFrom.SelectedIndex == -1 || this.cbxTo.SelectedIndex == -1)
            {
                return false;
            }
            return true;
        }

        private void OnToSelChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cbxTo.SelectedIndex == -1)
            {
                return;
            }
            if (this.cbxFrom.SelectedIndex == this.cbxTo.SelectedIndex)
            {
                // For example, with 3 items: if cbxTo becomes 1 while cbxFrom is 1, cbxFrom moves
                // to 2; if both are 2, cbxFrom wraps to 0. With a single item both stay on 0.
                // Changing cbxFrom here fires OnFromSelChanged, which switches the device.
                this.cbxFrom.SelectedIndex = this.cbxFrom.SelectedIndex < (this.cbxFrom.Items.Count -1) ? this.cbxFrom.SelectedIndex + 1 : 0;
            }
        }

        private void OnFromSelChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cbxFrom.SelectedIndex == -1)
            {
                return;
            }
            if (this.cbxFrom.SelectedIndex == this.cbxTo.SelectedIndex)
            {
                this.cbxTo.SelectedIndex = this.cbxTo.SelectedIndex < (this.cbxTo.Items.Count -1)  ? this.cbxTo.SelectedIndex + 1 : 0;
            }

            // Expects ItemsSource to be an ObservableCollection of ConnectedDeviceModel. The query
            // returns the first item whose Key equals the selected item's Key.
            var list = this.cbxFrom.ItemsSource as ObservableCollection<ConnectedDeviceModel>;
            var model = (from p in list where p.Key == list[this.cbxFrom.SelectedIndex].Key select p).FirstOrDefault();
            if (model == null)
            {
                return;
            }
            // Queued on the dispatcher, so the device switch runs after the current
            // selection-change handling has finished.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ConnectedDeviceViewModel.Instance.SwitchDevice(model.Device);
            }));
            
        }


        private void OnClick(object sender, RoutedEventArgs e)
        {
            // Marking the click handled stops it from bubbling to parent elements.
            e.Handled = true;
        }
        
    }
}
