using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>Starts the stand-ins of stubs/ that the tests talk to, once for all tests, and signs a user in.</summary>
    public class StubServers : IDisposable
    {
        public static readonly string StubsDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs"));
        private readonly Process webService;
        private readonly Process devices;

        public StubServers()
        {
            webService = Start("webservice.py", 18321);
            devices = Start("device.py", 18323);
            evritra.mivenor.service.evrirex.hostproxy.HostProxy.User.user = new evritra.mivenor.service.framework.services.Model.UserInfo { UserId = "7", UserName = "tester" };
        }

        public static Process Start(string script, int port)
        {
            var process = Process.Start(new ProcessStartInfo("python3", Path.Combine(StubsDir, script) + " " + port) { UseShellExecute = false });
            for (int i = 0; i < 100; i++)
            {
                try { new TcpClient("127.0.0.1", port).Close(); return process; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new InvalidOperationException(script + " did not start");
        }

        /// <summary>What the stand-in on the port has recorded.</summary>
        public static string Records(int port = 18321)
        {
            using (var client = new WebClient()) return client.DownloadString("http://127.0.0.1:" + port + "/records");
        }

        public void Dispose()
        {
            webService.Kill();
            devices.Kill();
        }
    }

    [CollectionDefinition("stubs")]
    public class StubsCollection : ICollectionFixture<StubServers> { }
}
