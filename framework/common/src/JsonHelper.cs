using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace evritra.mivenor.service.common.utilities
{
    public static class JsonHelper
    {
        public static T DeserializeJson2Object<T>(string json)
        {
            return string.IsNullOrEmpty(json) ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }

        public static List<T> DeserializeJson2List<T>(string json)
        {
            return DeserializeJson2Object<List<T>>(json);
        }

        public static JArray DeserializeJson2JArray(string json)
        {
            return string.IsNullOrEmpty(json) ? null : JArray.Parse(json);
        }

        public static List<T> DeserializeJson2ListFromFile<T>(string path)
        {
            return File.Exists(path) ? DeserializeJson2List<T>(File.ReadAllText(path)) : null;
        }

        public static void SerializeObject2File(string path, object value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, SerializeObject2Json(value));
        }

        public static string SerializeObject2Json(object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}
