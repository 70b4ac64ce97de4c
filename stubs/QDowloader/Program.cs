// Stand-in for the QDownloader tool (QDowloader\QDowloader.exe), not the tool itself: no phone is
// flashed. Called as "QDowloader.exe EvritraMIVENOR <firehose .mbn file> HIDEGUI", it reads the given
// file in four parts and prints the status lines the tool prints; a missing file is an invalid
// configuration and a failed download, with exit code 1.
using System;
using System.IO;

namespace QDowloader
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string file = args.Length > 1 ? args[1] : string.Empty;
            if (!File.Exists(file))
            {
                Status("config_invalid");
                Status("download_failed");
                Status("download_errcode_2");
                Status("download_end");
                return 1;
            }
            Status("config_valid");
            Status("wait_dut");
            Status("dut_connected");
            Status("download_start");
            using (FileStream stream = File.OpenRead(file))
            {
                byte[] part = new byte[Math.Max(1, stream.Length / 4 + 1)];
                while (stream.Read(part, 0, part.Length) > 0)
                {
                    Status(string.Format(System.Globalization.CultureInfo.InvariantCulture, "download_percent_{0:0.00}", stream.Position * 100.0 / Math.Max(1, stream.Length)));
                }
            }
            Status("download_success");
            Status("download_end");
            return 0;
        }

        private static void Status(string status)
        {
            Console.Out.Write("Status=status_flash_" + status + "\r\n");
            Console.Out.Flush();
        }
    }
}
