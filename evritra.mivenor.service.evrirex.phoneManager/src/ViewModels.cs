using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using evritra.mivenor.service.evrirex.hostproxy;
using evritra.mivenor.service.evrirex.phoneManager.OneKeyClone.View;
using evritra.mivenor.service.evrirex.phoneManager.ViewModels;
using evritra.mivenor.service.framework.services.Device;
using evritra.themes.generic.Command;
using evritra.themes.generic.ViewModels;

namespace evritra.mivenor.service.evrirex.phoneManager.ViewModels
{
    public class ConnectedDeviceModel
    {
        public string Key { get; set; }
        public DeviceEx Device { get; set; }
    }

    /// <summary>The phones the host has connected; the switched one becomes the host's master device.</summary>
    public class ConnectedDeviceViewModel : ViewModelBase
    {
        private static ConnectedDeviceViewModel instance;

        public static ConnectedDeviceViewModel Instance => instance ?? (instance = new ConnectedDeviceViewModel());

        public ObservableCollection<ConnectedDeviceModel> ConnectedDevices { get; } = new ObservableCollection<ConnectedDeviceModel>(
            (HostProxy.deviceManager?.ConntectedDevices ?? Enumerable.Empty<DeviceEx>()).Select(d => new ConnectedDeviceModel { Key = d.Identifer, Device = d }));

        public void SwitchDevice(DeviceEx device)
        {
            HostProxy.deviceManager.MasterDevice = device;
            OnPropertyChanged("MasterDevice");
        }
    }
}

namespace evritra.mivenor.service.evrirex.phoneManager.OneKeyClone.ViewMode
{
    public class CloneMgrViewModelEx : ViewModelBase
    {
        private CloneWindow window;
        private ConnectedDeviceModel source;
        private ConnectedDeviceModel target;

        public CloneMgrViewModelEx()
        {
            CloseCommand = new ReplayCommand(CloseCommandHandler);
        }

        public ObservableCollection<ConnectedDeviceModel> Devices => ConnectedDeviceViewModel.Instance.ConnectedDevices;

        public ConnectedDeviceModel Source
        {
            get { return source; }
            set { source = value; OnPropertyChanged("Source"); }
        }

        public ConnectedDeviceModel Target
        {
            get { return target; }
            set { target = value; OnPropertyChanged("Target"); }
        }

        public ICommand CloseCommand { get; }

        public void Init(CloneWindow wnd)
        {
            window = wnd;
        }

        /// <summary>Asks with the confirm box before the clone window closes.</summary>
        private void CloseCommandHandler(object data)
        {
            if (new MessageBoxEx { Owner = window }.ShowDialog() == true)
            {
                window.Close();
            }
        }
    }
}
