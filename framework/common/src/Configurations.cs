using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace evritra.mivenor.service.common.utilities
{
    /// <summary>
    /// Settings of the program, read from settings.json beside it.
    /// </summary>
    public static class Configurations
    {
        private static readonly JObject settings = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.json")));

        public static string GetSetting(string key)
        {
            return settings.Value<string>(key);
        }

        public static string ServiceInterfaceUrl => GetSetting("ServiceInterfaceUrl");

        private static string LocalPath(string key) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, GetSetting(key));

        /// <summary>Where ROMs are downloaded and unzipped.</summary>
        public static string SaveRomPath => LocalPath("saveRomPath");

        /// <summary>The log a failed rescue leaves, uploaded to the service.</summary>
        public static string RescueFailedLogPath => LocalPath("rescueFailedLogPath");

        /// <summary>The list of manual matches whose resources were downloaded.</summary>
        public static string DownloadedMatchPath => LocalPath("downloadedMatchPath");

        /// <summary>The user's options file, with the devices each user registered.</summary>
        public static string DefaultOptionsFileName => GetSetting("defaultOptionsFileName");
    }
}

namespace evritra.mivenor.service.evrirex.flash.common.Services
{
    public static class Configurations
    {
        public static string GetConfig(string key)
        {
            return evritra.mivenor.service.common.utilities.Configurations.GetSetting(key);
        }
    }
}
