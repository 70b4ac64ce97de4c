using System.Windows.Threading;
using evritra.mivenor.service.framework.services;
using evritra.mivenor.service.framework.services.Model;
using evritra.mivenor.service.framework.socket;
using evritra.themes.generic.Component;

namespace evritra.mivenor.service.evrirex.hostproxy
{
    /// <summary>What the host hands to its plug-ins.</summary>
    public static class HostProxy
    {
        public static UserService User { get; } = new UserService();

        public static IHost Host { get; set; }

        public static GoogleAnalyticsTracker GoogleAnalyticsTracker { get; } = new GoogleAnalyticsTracker();

        /// <summary>The host's panels and navigation; set by the host.</summary>
        public static IHostOperationService HostOperationService { get; set; }

        public static IHostNavigation HostNavigation { get; set; }

        public static ILanguage LanguageService { get; set; } = new LanguageService();

        /// <summary>The phones the host has found; set by the host.</summary>
        public static DeviceManager deviceManager { get; set; }

        public static SequenceGenerator Sequence { get; } = new SequenceGenerator();

        /// <summary>The host's UI dispatcher; set by the host.</summary>
        public static Dispatcher CurrentDispatcher { get; set; }

        private static HostMaskLayerWrapper hostMaskLayerWrapper;

        public static HostMaskLayerWrapper HostMaskLayerWrapper => hostMaskLayerWrapper ?? (hostMaskLayerWrapper = new HostMaskLayerWrapper());
    }
}

namespace evritra.mivenor.service.framework.services.Model
{
    public class UserInfo
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
    }

    /// <summary>The signed-in user; user stays null until someone signs in.</summary>
    public class UserService
    {
        public UserInfo user { get; set; }
    }
}

namespace evritra.mivenor.service.framework.services
{
    public class GoogleAnalyticsTracker
    {
        public GoogleAnalytics.Tracker Tracker { get; } = new GoogleAnalytics.SimpleTracker();
    }

    public interface IHostOperationService
    {
        void ShowDownloadPanel();
    }

    public interface IHostNavigation
    {
        string CurrentPluginID { get; }
    }
}
