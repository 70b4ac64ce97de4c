using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using evritra.mivenor.service.common.utilities;
using evritra.mivenor.service.common.webservices.Content;
using evritra.mivenor.service.evrirex.rescue.Business;
using evritra.mivenor.service.evrirex.rescue.Entity;
using evritra.mivenor.service.evrirex.rescue.Entity.Contract;
using evritra.mivenor.service.evrirex.rescue.manager;
using evritra.mivenor.service.evrirex.rescue.Unity;
using evritra.mivenor.service.evrirex.flash.common;
using evritra.mivenor.service.framework.download.DownloadUnity;
using evritra.mivenor.service.framework.services;
using evritra.mivenor.service.framework.services.Device;
using Xunit;

namespace Tests
{
    [Collection("stubs")]
    public class RescueTests
    {
        /// <summary>The ROM the service matches for the XT1001 with this memory, to go into the ROM folder.</summary>
        private static RomEntity Matched(string memory)
        {
            var request = new ResourceRequestModel();
            request.AddParameter("modelName", "XT1001");
            request.AddParameter("memory", memory);
            var rom = ResourceManager.SingleInstance.GetRescueResources(request, out string code).RomResource;
            return new RomEntity { downloadUrl = rom.URI, downloadFileName = rom.Name, tempFileName = rom.Name + ".tmp", saveLocalPath = Configurations.SaveRomPath, downloadMD5 = rom.MD5 };
        }

        private static DownloadStatus Download(RomEntity rom)
        {
            var download = new BrickFlashRomDownload();
            var ended = new BlockingCollection<DownloadStatus>();
            download.OnDownloadStatusChanged += r =>
            {
                if (r.downloadStatus == DownloadStatus.Complete || r.downloadStatus == DownloadStatus.Error)
                    ended.Add(r.downloadStatus);
            };
            download.StartDownload(rom);
            Assert.True(ended.TryTake(out DownloadStatus status, 10000));
            return status;
        }

        [Fact]
        public void DownloadsMatchedRomsResumesAndRefusesWrongMd5()
        {
            foreach (var rom in new[] { Matched("3G"), Matched("4G") })
            {
                File.Delete(Path.Combine(rom.saveLocalPath, rom.downloadFileName));
                Assert.Equal(DownloadStatus.Complete, Download(rom));
                Assert.Equal(rom.downloadMD5, GlobalFun.GetMd5Hash(Path.Combine(rom.saveLocalPath, rom.downloadFileName)), StringComparer.OrdinalIgnoreCase);
            }

            var resumed = Matched("3G");
            string final = Path.Combine(resumed.saveLocalPath, resumed.downloadFileName);
            File.WriteAllBytes(Path.Combine(resumed.saveLocalPath, resumed.tempFileName), File.ReadAllBytes(final).Take(100).ToArray());
            File.Delete(final);
            Assert.Equal(DownloadStatus.Complete, Download(resumed));
            Assert.Equal(resumed.downloadMD5, GlobalFun.GetMd5Hash(final), StringComparer.OrdinalIgnoreCase);

            var wrong = Matched("4G");
            wrong.downloadFileName = "wrong.zip";
            wrong.tempFileName = "wrong.zip.tmp";
            wrong.downloadMD5 = "00000000000000000000000000000000";
            Assert.Equal(DownloadStatus.Error, Download(wrong));
            Assert.False(File.Exists(Path.Combine(wrong.saveLocalPath, "wrong.zip")) || File.Exists(Path.Combine(wrong.saveLocalPath, "wrong.zip.tmp")));
        }

        [Fact]
        public void UnzipsDownloadedRomWith7z()
        {
            // The success event looks up the flash file through CommonHelper, whose WPF-typed
            // member Mono cannot load: here the unzip's own progress shows its end.
            foreach (string memory in new[] { "3G", "4G" })
            {
                var rom = Matched(memory);
                Download(rom);
                string folder = Path.Combine(Configurations.SaveRomPath, "XT1001_CN_" + memory);
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
                var unzip = new BrickFlashUnZip();
                unzip.UnZip(rom);
                for (int i = 0; i < 100 && unzip.UnZipPercent < 100; i++) Thread.Sleep(100);
                Assert.Equal(100, unzip.UnZipPercent);
                Assert.Equal("system image " + memory, File.ReadAllText(Path.Combine(folder, "system.img")));
            }

            var missing = new BrickFlashUnZip();
            UnZipStatusEventArgs status = null;
            missing.OnUnZipStatusChanged += (s, e) => status = e;
            missing.UnZip(new RomEntity { downloadFileName = "missing.zip" });
            Assert.Equal(UnZipStatus.UNZIP_GETSIZE_FAILED, status.Status);

            // A damaged archive whose name holds "ok": 7z fails with a CRC error.
            string damaged = Path.Combine(Configurations.SaveRomPath, "notebook.zip");
            using (var zip = new ZipArchive(File.Create(damaged), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("chapter.txt", CompressionLevel.NoCompression).Open())) writer.Write("chapter one");
            byte[] bytes = File.ReadAllBytes(damaged);
            bytes[30 + bytes[26] + bytes[28] + 2] ^= 0xFF;
            File.WriteAllBytes(damaged, bytes);
            if (Directory.Exists(Path.ChangeExtension(damaged, null))) Directory.Delete(Path.ChangeExtension(damaged, null), true);
            var broken = new BrickFlashUnZip();
            var ended = new BlockingCollection<UnZipStatus>();
            broken.OnUnZipStatusChanged += (s, e) => ended.Add(e.Status);
            broken.UnZip(new RomEntity { downloadFileName = "notebook.zip" });
            Assert.True(ended.TryTake(out UnZipStatus result, 10000));
            Assert.Equal(UnZipStatus.UNZIP_FAILED, result);
        }

        private static List<QDownloaderResult> Flash(string mbn)
        {
            var worker = new QDowloaderWorker();
            var results = new BlockingCollection<QDownloaderResult>();
            worker.OnQDownloaderStatusChanged += (s, e) => results.Add(e.Result);
            worker.Execute(mbn);
            var seen = new List<QDownloaderResult>();
            while (results.TryTake(out QDownloaderResult result, 20000))
            {
                seen.Add(result);
                if (result.BrickFlashStatus == BrickFlashStatus.DownloadFinish) break;
            }
            worker.Dispose();
            return seen;
        }

        [Fact]
        public void FlashesThroughQDownloaderToSuccessAndFailure()
        {
            // Where the adapter looks for cmd.exe on this machine: the path, here the program's folder.
            Environment.SetEnvironmentVariable("PATH", AppDomain.CurrentDomain.BaseDirectory + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            string mbn = Path.Combine(Path.GetTempPath(), "prog_firehose_ddr.mbn");
            File.WriteAllText(mbn, "firehose programmer");

            var flashed = Flash(mbn);
            Assert.Equal(BrickFlashStatus.ConfigValid, flashed[0].BrickFlashStatus);
            Assert.Equal("100.00", flashed.Last(r => r.BrickFlashStatus == BrickFlashStatus.DownloadPercent).BrickFlashValue);
            Assert.Contains(flashed, r => r.BrickFlashStatus == BrickFlashStatus.DownlloadSuccess);

            var failed = Flash(mbn + ".missing");
            Assert.Equal(new[] { BrickFlashStatus.ConfigInvalid, BrickFlashStatus.DownloadFailed, BrickFlashStatus.DownloadErrorCode, BrickFlashStatus.DownloadFinish }, failed.Select(r => r.BrickFlashStatus).ToArray());

            // The programmer file is held against writes until it is released, and a file that
            // another holder keeps open is reported as not held.
            Assert.True(CommonClr.HoldFile(true, mbn));
            Assert.Throws<IOException>(() => File.WriteAllText(mbn, "changed"));
            Assert.True(CommonClr.HoldFile(false, mbn));
            File.WriteAllText(mbn, "firehose programmer");
            using (File.Open(mbn, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                Assert.False(CommonClr.HoldFile(true, mbn));
        }

        [Fact]
        public void ReadsDevicesInFastbootAndMatchesTheirRoms()
        {
            var devices = new DeviceManager();
            devices.Refresh();
            var business = new FlashBusiness();

            var matched = business.Match(devices.ConntectedDevices.Single(d => d.Identifer == "ZY22K1L2M3"));
            Assert.Equal("XT1001_CN_3G.zip", matched.resource.RomResource.Name);
            Assert.Equal("3G", matched.aparams["memory"]);
            Assert.Equal("HW03", business.Match(devices.ConntectedDevices.Single(d => d.Identifer == "ZY22N4P5Q6")).resource.HWCode);
            Assert.Null(business.Match(devices.ConntectedDevices.First(d => d.ConnectType == ConnectType.ADB)));
        }

        [Fact]
        public void UploadsFailedRescueLog()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Configurations.RescueFailedLogPath));
            File.WriteAllText(Configurations.RescueFailedLogPath, "step 3 failed");
            var fields = new Dictionary<string, string> { { "rescueId", "42" }, { "flag", "rescue" } };
            Assert.Contains("0000", GlobalFun.Upload(StaticResource.WebAPI.RESUCE_FAILED_UPLOAD, Configurations.RescueFailedLogPath, fields).Result);
            Assert.Contains("step 3 failed", StubServers.Records());
        }
    }
}
