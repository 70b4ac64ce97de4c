using System.Linq;
using evritra.mivenor.service.evrirex.hostproxy;
using evritra.mivenor.service.evrirex.phoneManager.ViewModels;
using evritra.mivenor.service.framework.services;
using Xunit;

namespace Tests
{
    // The clone window and its views need WPF; the phone list the two boxes share and the switch run here.
    [Collection("stubs")]
    public class OneKeyCloneTests
    {
        [Fact]
        public void ListsHostPhonesAndSwitchesMaster()
        {
            HostProxy.deviceManager = new DeviceManager();
            HostProxy.deviceManager.Refresh();
            var phones = ConnectedDeviceViewModel.Instance.ConnectedDevices;
            Assert.Equal(new[] { "ZY22A1B2C3", "ZY22D4E5F6", "ZY22G7H8J9", "ZY22K1L2M3", "ZY22N4P5Q6" }, phones.Select(p => p.Key));
            ConnectedDeviceViewModel.Instance.SwitchDevice(phones[2].Device);
            Assert.Same(phones[2].Device, HostProxy.deviceManager.MasterDevice);
        }
    }
}
