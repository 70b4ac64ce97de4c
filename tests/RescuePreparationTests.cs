using evritra.mivenor.service.common.utilities;
using evritra.mivenor.service.common.webservices.Content;
using evritra.mivenor.service.common.webservices.Services;
using evritra.mivenor.service.evrirex.flash.UserControlsViewModel.Windows;
using Xunit;

namespace Tests
{
    // RescuePreparationViewModel holds WPF Visibility values, which Mono cannot load; its request
    // runs here as the view model makes it.
    [Collection("stubs")]
    public class RescuePreparationTests
    {
        [Fact]
        public void FastbootSupportListComesFromService()
        {
            var answer = new Services().Request(StaticResource.WebAPI.RESUCE_CHECK_SUPPORT_FASTBOOT_MODE, null);
            var names = JsonHelper.DeserializeJson2List<FastbootModeMaketName>(answer == null ? null : answer.ToString());
            Assert.Contains(names, n => n.readSupport);
            Assert.Contains(names, n => !n.readSupport);
        }

    }
}
