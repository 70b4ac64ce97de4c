using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using evritra.mivenor.service.evrirex.flash.common;
using evritra.mivenor.service.common.utilities;
using evritra.mivenor.service.framework.download;
using evritra.mivenor.service.framework.download.DownloadControllerImpl;
using evritra.mivenor.service.framework.download.DownloadUnity;
using evritra.mivenor.service.framework.services.Download;

namespace evritra.mivenor.service.framework.download.DownloadUnity
{
    public enum DownloadStatus { Wait, Downloading, Pause, Stop, Error, WaitRedownload, CheckMd5File, Complete, Unzipping, UnzipFailed, Success }
}

namespace evritra.mivenor.service.framework.services.Download
{
    public class RemoteDownloadStatusEventArgs : EventArgs
    {
        public string FileUrl { get; set; }
        public DownloadStatus Status { get; set; }
    }

    /// <summary>Where the host keeps what it downloads: the "saveRomPath" folder.</summary>
    public class DownloadService
    {
        public string GetFilePath(string url)
        {
            return Path.Combine(Configurations.SaveRomPath, Path.GetFileName(new Uri(url).LocalPath));
        }
    }

    /// <summary>A file a rescue asks the host to download, kept under the name it has in its URL.</summary>
    public class DownloadInfo : AbstractDownloadInfo
    {
        public string DownloadUrl
        {
            get { return downloadUrl; }
            set
            {
                downloadUrl = value;
                downloadFileName = Path.GetFileName(new Uri(value).LocalPath);
                tempFileName = downloadFileName + ".tmp";
                saveLocalPath = Configurations.SaveRomPath;
            }
        }

        public string FileUrl => downloadUrl;

        public string MD5 { get { return downloadMD5; } set { downloadMD5 = value; } }

        public string FileType { get; set; }

        public bool UnZip { get; set; }

        public bool IsManualMatch { get; set; }
    }

    /// <summary>
    /// The host's downloads of what a rescue needs: each file through the download controller, an
    /// archive then unzipped by 7z\7z.exe beside the program into a folder of its name. Every change
    /// is told to the DownloadManager; the caller's callback hears Success once all files are there.
    /// </summary>
    public class DownloadResourcesManager
    {
        public static DownloadResourcesManager SingleInstance { get; } = new DownloadResourcesManager();

        private readonly DownloadService service = new DownloadService();

        public void PrepareFlashingResources(string modelName, List<DownloadInfo> infos, Action<string, DownloadStatus> callback)
        {
            int left = infos.Count;
            GeneralDownloadController controller = new GeneralDownloadController();
            controller.DownloadStatusChanged = info =>
            {
                DownloadStatus status = info.downloadStatus;
                if (status == DownloadStatus.Complete && ((DownloadInfo)info).UnZip)
                {
                    Tell(info.downloadUrl, DownloadStatus.Unzipping);
                    callback(modelName, DownloadStatus.Unzipping);
                    status = UnZip(Path.Combine(info.saveLocalPath, info.downloadFileName)) ? DownloadStatus.Complete : DownloadStatus.UnzipFailed;
                }
                Tell(info.downloadUrl, status);
                if (status != DownloadStatus.Complete)
                    callback(modelName, status);
                else if (Interlocked.Decrement(ref left) == 0)
                    callback(modelName, DownloadStatus.Success);
            };
            foreach (DownloadInfo info in infos)
            {
                if (ResourceReadly(new List<string> { info.downloadUrl }))
                {
                    info.downloadStatus = DownloadStatus.Complete;
                    controller.DownloadStatusChanged(info);
                }
                else
                    controller.Start(info);
            }
        }

        public void DownloadIcon(DownloadInfo info, Action<string, DownloadStatus> callback)
        {
            info.UnZip = false;
            PrepareFlashingResources(null, new List<DownloadInfo> { info }, callback);
        }

        /// <summary>True when every file is already downloaded.</summary>
        public bool ResourceReadly(List<string> urls)
        {
            return urls.All(url => File.Exists(service.GetFilePath(url)));
        }

        /// <summary>The server's size of the file, 0 when it cannot be asked.</summary>
        public long GetFileSize(string url)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "HEAD";
                using (WebResponse response = request.GetResponse())
                    return response.ContentLength;
            }
            catch (WebException)
            {
                return 0;
            }
        }

        private static void Tell(string url, DownloadStatus status)
        {
            FlashContext.SingleInstance.DownloadManager?.OnDownloadStatusChanged(new RemoteDownloadStatusEventArgs { FileUrl = url, Status = status });
        }

        private static bool UnZip(string zip)
        {
            string folder = Path.Combine(Path.GetDirectoryName(zip), Path.GetFileNameWithoutExtension(zip));
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"7z\7z.exe"), "x \"" + zip + "\" -y -o\"" + folder + "\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (Process process = Process.Start(start))
            {
                process.WaitForExit();
                return process.ExitCode == 0;
            }
        }
    }
}

namespace evritra.mivenor.service.framework.services
{
    /// <summary>The host's downloads; it reports each file's status changes.</summary>
    public class DownloadManager
    {
        public DownloadService DownloadService { get; } = new DownloadService();

        public event EventHandler<RemoteDownloadStatusEventArgs> DownloadStatusChanged;

        internal void OnDownloadStatusChanged(RemoteDownloadStatusEventArgs e)
        {
            DownloadStatusChanged?.Invoke(this, e);
        }
    }
}
