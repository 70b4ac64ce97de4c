using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using evritra.mivenor.service.common.utilities;
using evritra.mivenor.service.framework.devicemgt;
using evritra.mivenor.service.framework.services.Device;
using evritra.mivenor.service.framework.socket;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace evritra.mivenor.service.framework.services.Device
{
    public enum ConnectType { UNKNOWN, ADB, MTP, FASTBOOT, BACK_HOME }

    public enum DeviceSoftStateEx { Offline, Connected, FastbootMode, HOST_NOT_FIND_DEVICE }

    public enum DevicePhysicalStateEx { Offline, Online }

    /// <summary>A phone the host has found.</summary>
    public class DeviceEx
    {
        public string Identifer { get; set; }
        public ConnectType ConnectType { get; set; }
        public DeviceSoftStateEx SoftStatus { get; set; }
        public DevicePhysicalStateEx PhysicalStatus { get; set; }
        /// <summary>True while a plug-in works with the device, so others leave it alone.</summary>
        public bool IsLockedForBusiness { get; set; }
    }
}

namespace evritra.mivenor.service.framework.services
{
    public interface ILanguage
    {
        bool IsNeedTranslate();
        string Translate(string text);
    }

    /// <summary>The program's texts are English only, so nothing needs translating.</summary>
    public class LanguageService : ILanguage
    {
        public bool IsNeedTranslate() => false;

        public string Translate(string text) => text;
    }

    /// <summary>The host's main window, as handed to the plug-ins.</summary>
    public interface IHost
    {
        IntPtr HostMainWindowHandle { get; }
    }

    /// <summary>
    /// The connected phones, as listed by the device service at the "DeviceServer" setting (host:port).
    /// </summary>
    public class DeviceManager
    {
        public IList<DeviceEx> ConntectedDevices { get; private set; } = new List<DeviceEx>();
        public DeviceEx MasterDevice { get; set; }

        /// <summary>The phone the flash engine works on (the engine sets it when it finds the phone itself).</summary>
        public DeviceEx CurrentDevice { get; set; }

        public void Refresh()
        {
            string[] server = Configurations.GetSetting("DeviceServer").Split(':');
            string host = server[0];
            int port = int.Parse(server[1]);
            JObject answer;
            using (MessageReaderAndWriter rw = new MessageReaderAndWriter(host, port, null))
            {
                rw.Send("listDevices", new List<string>(), 0);
                answer = rw.ReadMessage("listDevicesResponse", 5000);
            }
            ConntectedDevices = answer["devices"].Select(d => (DeviceEx)new TcpAndroidDevice
            {
                Identifer = (string)d["id"],
                ConnectType = (ConnectType)Enum.Parse(typeof(ConnectType), (string)d["connectType"]),
                SoftStatus = (DeviceSoftStateEx)Enum.Parse(typeof(DeviceSoftStateEx), (string)d["softStatus"]),
                PhysicalStatus = DevicePhysicalStateEx.Online,
                ConnectedAppType = (string)d["appType"],
                MessageManager = new MessageManager(host, port, (string)d["id"])
            }).ToList();
            MasterDevice = ConntectedDevices.FirstOrDefault();
        }
    }
}

namespace evritra.mivenor.service.framework.devicemgt
{
    /// <summary>A phone whose app talks to the host over a socket.</summary>
    public class TcpAndroidDevice : DeviceEx
    {
        public string ConnectedAppType { get; set; }
        public MessageManager MessageManager { get; set; }
    }
}

namespace evritra.mivenor.service.framework.msgConstant
{
    public static class MessageConstant
    {
        public static string getResponseAction(string requestAction)
        {
            return requestAction + "Response";
        }
    }
}

namespace evritra.mivenor.service.framework.socket
{
    public class PropItem
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class SequenceGenerator
    {
        private long last;

        public long New()
        {
            return Interlocked.Increment(ref last);
        }
    }

    public class MessageManager
    {
        private readonly string host;
        private readonly int port;
        private readonly string deviceId;

        public MessageManager(string host, int port, string deviceId)
        {
            this.host = host;
            this.port = port;
            this.deviceId = deviceId;
        }

        public MessageReaderAndWriter CreateMessageReaderAndWriter()
        {
            return new MessageReaderAndWriter(host, port, deviceId);
        }
    }

    /// <summary>
    /// One connection to a phone: messages are JSON lines {device, action, sequence, params};
    /// answers carry the response action and a content list of key/value items.
    /// </summary>
    public class MessageReaderAndWriter : IDisposable
    {
        private readonly TcpClient client;
        private readonly StreamReader reader;
        private readonly StreamWriter writer;
        private readonly string deviceId;

        public MessageReaderAndWriter(string host, int port, string deviceId)
        {
            this.deviceId = deviceId;
            client = new TcpClient(host, port);
            NetworkStream stream = client.GetStream();
            reader = new StreamReader(stream, Encoding.UTF8);
            writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
        }

        public bool Send(string action, List<string> parameters, long sequence)
        {
            try
            {
                writer.WriteLine(JsonConvert.SerializeObject(new { device = deviceId, action, sequence, @params = parameters }, Formatting.None));
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        public bool Receive(string action, ref List<PropItem> content, int timeout)
        {
            JObject message = ReadMessage(action, timeout);
            content = message?["content"]?.ToObject<List<PropItem>>();
            return message != null;
        }

        /// <summary>Reads until the given action arrives; TimeoutException when none does in time.</summary>
        public JObject ReadMessage(string action, int timeout)
        {
            client.ReceiveTimeout = timeout;
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    JObject message = JObject.Parse(line);
                    if ((string)message["action"] == action)
                    {
                        return message;
                    }
                }
                return null;
            }
            catch (IOException ex) when (ex.InnerException is SocketException)
            {
                throw new TimeoutException("No " + action + " within " + timeout + " ms.", ex);
            }
        }

        public void Dispose()
        {
            client.Close();
        }
    }
}
