using System.Reflection;
using System.Threading;
using evritra.mivenor.service.evrirex.common.ObtainUserConsent;
using evritra.mivenor.service.evrirex.hostproxy;
using evritra.mivenor.service.framework.services;
using Xunit;

namespace Tests
{
    [Collection("stubs")]
    public class ObtainUserConsentTests
    {
        private static DeviceManager Devices()
        {
            var manager = new DeviceManager();
            manager.Refresh();
            HostProxy.deviceManager = manager;
            return manager;
        }

        // Check itself builds the WPF mask view, which Mono cannot load; its phone exchange runs here.
        [Theory]
        [InlineData(1, "Allow")]
        [InlineData(2, "Deny")]
        public void PhoneAnswerDecides(int device, string expected)
        {
            var manager = Devices();
            var doTask = typeof(BackupObtainUserConsent).GetMethod("DoTask", BindingFlags.NonPublic | BindingFlags.Instance);
            object result = doTask.Invoke(new BackupObtainUserConsent(), new object[] { "t", manager.ConntectedDevices[device], 0, CancellationToken.None, 2000 });
            Assert.Equal(expected, result.ToString());
        }
    }
}
