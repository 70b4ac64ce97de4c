using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace evritra.mivenor.service.common.utilities
{
    public static class GlobalFun
    {
        public static bool Exists(string path) => !string.IsNullOrEmpty(path) && File.Exists(path);

        /// <summary>A byte count as text in B, KB, MB or GB with the given number format.</summary>
        public static string ConvertLong2String(long size, string format)
        {
            string[] units = { "B", "KB", "MB", "GB" };
            double value = size;
            int unit = 0;
            while (value >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return value.ToString(format, CultureInfo.InvariantCulture) + units[unit];
        }

        public static string DecodeBase64(string text) => Encoding.UTF8.GetString(Convert.FromBase64String(text));

        public static string GetMd5Hash(string file)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(file))
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        /// <summary>This installation's id, made once and kept beside the program.</summary>
        public static string GetClientUUID()
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "client.uuid");
            if (!File.Exists(file))
            {
                File.WriteAllText(file, Guid.NewGuid().ToString());
            }
            return File.ReadAllText(file).Trim();
        }

        public static RegionInfo GetRegionInfo() => RegionInfo.CurrentRegion;

        public static void OpenUrlByBrowser(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                Process.Start(url);
            }
        }

        /// <summary>Posts the file with the form fields as multipart form data.</summary>
        public static Task<string> Upload(string url, string filePath, Dictionary<string, string> formFields)
        {
            return Task.Run(async () =>
            {
                using (HttpClient client = new HttpClient())
                using (MultipartFormDataContent form = new MultipartFormDataContent())
                {
                    foreach (KeyValuePair<string, string> field in formFields)
                    {
                        form.Add(new StringContent(field.Value ?? string.Empty), field.Key);
                    }
                    form.Add(new ByteArrayContent(File.ReadAllBytes(filePath)), "file", Path.GetFileName(filePath));
                    HttpResponseMessage response = await client.PostAsync(url, form);
                    return await response.Content.ReadAsStringAsync();
                }
            });
        }
    }

    public static class HardDisk
    {
        public static long GetHardDiskFreeSpace(string path)
        {
            return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path))).AvailableFreeSpace;
        }
    }

    public static class EqualityComparerHelper<T>
    {
        /// <summary>Items are equal when the key the selector reads is equal.</summary>
        public static IEqualityComparer<T> CreateComparer(Func<T, object> keySelector) => new KeyComparer(keySelector);

        private class KeyComparer : IEqualityComparer<T>
        {
            private readonly Func<T, object> key;

            public KeyComparer(Func<T, object> key)
            {
                this.key = key;
            }

            public bool Equals(T x, T y) => Equals(key(x), key(y));

            public int GetHashCode(T obj) => key(obj)?.GetHashCode() ?? 0;
        }
    }

    /// <summary>
    /// JSON files the program keeps for itself beside it, AES-encrypted with a key made from the
    /// "DataFileKey" setting.
    /// </summary>
    public static class FileHelper
    {
        private static string FullPath(string file) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);

        private static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(Configurations.GetSetting("DataFileKey") ?? string.Empty));
            }
            aes.IV = aes.Key.Take(16).ToArray();
            return aes;
        }

        private static JObject Read(string file)
        {
            if (!File.Exists(FullPath(file)))
            {
                return new JObject();
            }
            using (Aes aes = CreateAes())
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                byte[] data = File.ReadAllBytes(FullPath(file));
                return JObject.Parse(Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length)));
            }
        }

        /// <summary>The first token the JSON path selects, or null.</summary>
        public static T ReadJtokenWithAesDecrypt<T>(string file, string jsonPath) where T : JToken
        {
            return Read(file).SelectTokens(jsonPath).FirstOrDefault() as T;
        }

        /// <summary>Sets the key of the file's root object to the value; overwrite false keeps a key already there.</summary>
        public static void WriteJsonWithAesEncrypt(string file, string key, object value, bool overwrite)
        {
            JObject root = Read(file);
            if (overwrite || root[key] == null)
            {
                root[key] = JToken.FromObject(value);
            }
            using (Aes aes = CreateAes())
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] data = Encoding.UTF8.GetBytes(root.ToString(Formatting.None));
                File.WriteAllBytes(FullPath(file), encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
