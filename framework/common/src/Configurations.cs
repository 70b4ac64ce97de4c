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
