/*
 * View model for a list of candidate devices that the user picks from, with a detail dialog for
 * each device. LoadData copies a device list into Devices and appends an "Other device" entry with
 * id "-1". OKCommand and AutoMatch pass the chosen device to the callback given to the first
 * constructor. DetailCommand opens a modal detail view for the device behind the clicked list
 * item, except for the "-1" entry. The second constructor sets the static IsMatch flag and stores
 * a window and a main view model instead of a callback.
 */
using evritra.mivenor.service.framework.services;
using evritra.themes.generic.Command;
using evritra.themes.generic.Component;
using evritra.themes.generic.Controls.Windows;
using evritra.themes.generic.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using evritra.mivenor.service.evrirex.flash.common;
using evritra.mivenor.service.evrirex.rescue.Business;
using evritra.mivenor.service.evrirex.rescue.Controls;
using evritra.mivenor.service.evrirex.rescue.common;
using evritra.mivenor.service.evrirex.hostproxy;
namespace evritra.mivenor.service.evrirex.rescue.ViewModels
{
    public class DeviceAutoMatchViewModel : ViewModelBase
    {
        /// <summary>
        /// Receives the chosen device. It stays null when the window constructor is used, so OK
        /// then only clears loadingWindow.
        /// </summary>
        protected Action<DeviceModel> action;
        /// <summary>
        /// Stored by AutoMatch.
        /// </summary>
        protected bool gotoResucematch;

        private Window _window;
        private UpdateMainViewModel _mainViewModel;
        public DeviceAutoMatchViewModel(Action<DeviceModel> action)
        {
            this.action = action;
            Devices = new ObservableCollection<DeviceModel>();
            DetailCommand = new ReplayCommand(DetailCommandHandler);
            OKCommand = new ReplayCommand(OKCommandHandler);
        }

        public DeviceAutoMatchViewModel(Window window, UpdateMainViewModel mainViewModel)
        {
            IsMatch = true;
            _window = window;
            _mainViewModel = mainViewModel;
            Devices = new ObservableCollection<DeviceModel>();
            DetailCommand = new ReplayCommand(DetailCommandHandler);
            OKCommand = new ReplayCommand(OKCommandHandler);
        }
        /// <summary>
        /// Null data leaves Devices untouched. Devices is never cleared, so each call appends
        /// again. For example, two devices give three entries, the last being "Other device" with
        /// id "-1".
        /// </summary>
        public override void LoadData(object data)
        {
            if (data == null)
            {
                return;
            }
            (data as List<DeviceModel>).ForEach(n =>  {
                Devices.Add(n);
            });
            Devices.Add(new DeviceModel() { id = "-1", ModelName = "Other device" });
        }
        /// <summary>
        /// Goes through the same handler as OKCommand, so an automatic match and a manual pick
        /// reach the callback the same way.
        /// </summary>
        public void AutoMatch(DeviceModel model, bool gotoResucematch)
        {
            this.gotoResucematch = gotoResucematch;
            OKCommandHandler(model);
        }

        public System.Windows.Window loadingWindow { get; private set; }

        private void OKCommandHandler(object parameter)
        {
            // Cleared on every call, even when no device is passed.
            loadingWindow = null;

            if (parameter == null)
            {
                return;
            }
            // A parameter that isn't a DeviceModel becomes null and is still passed to the
            // callback.
            DeviceModel device = parameter as DeviceModel;
            action?.Invoke(device);
        }

        private void DetailCommandHandler(object parameter)
        {
            // The command parameter has to be the ListViewItem, whose DataContext holds the
            // DeviceModel.
            DeviceModel device = (parameter as ListViewItem).DataContext as DeviceModel;
            // The "-1" entry added by LoadData has no details to show.
            if (device.id == "-1")
            {
                return;
            }

            EvritraWindow win = new EvritraWindow();
            win.SizeToContent = SizeToContent.WidthAndHeight;
            var devicedetailViewModel = new DeviceDetailViewModel(device);
            win.Content = new DeviceDetailView() { DataContext = devicedetailViewModel };

            // The detail window starts centred on its owner, and win.ShowDialog is the action that
            // ProcessWithMask runs.
            HostProxy.HostMaskLayerWrapper.New(
                win,
                true,
                false,
                WindowStartupLocation.CenterOwner,
                HostMaskLayerWrapper.CloseMaskOperation.Cancel).ProcessWithMask(() => win.ShowDialog());
        }
        public Object Result { get; private set; }

        /// <summary>
        /// Static, so it is shared by every instance; the window constructor sets it to true.
        /// </summary>
        public static bool IsMatch { get; set; }

        public ReplayCommand DetailCommand { get; set; }
        public ReplayCommand OKCommand { get; private set; }
        public ObservableCollection<DeviceModel> Devices { get; set; }
    }
}
