using evritra.mivenor.service.common.utilities;

namespace evritra.mivenor.service.common.webservices.Content
{
    public static class StaticResource
    {
        /// <summary>Fixed endpoints of the web service, under ServiceInterfaceUrl.</summary>
        public static class WebAPI
        {
            public static readonly string RESUCE_AUTOMATCH_GETROM = Configurations.ServiceInterfaceUrl + "/rescue/automatch/getrom";
            public static readonly string RESUCE_AUTOMATCH_GETPARAMS_MAPPING = Configurations.ServiceInterfaceUrl + "/rescue/automatch/getparamsmapping";
            public static readonly string RESUCE_CHECK_SUPPORT_FASTBOOT_MODE = Configurations.ServiceInterfaceUrl + "/rescue/checksupportfastboot";
            public static readonly string RESUCE_FAILED_UPLOAD = Configurations.ServiceInterfaceUrl + "/rescue/failedupload";
        }

        public static class Content
        {
            public const string SUCCESS_CODE = "0000";
            public static string TOKEN = string.Empty;
            public static string GUID = string.Empty;
        }
    }
}
