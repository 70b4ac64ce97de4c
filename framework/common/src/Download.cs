using System;
using System.IO;
using evritra.mivenor.service.common.utilities;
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
}

namespace evritra.mivenor.service.framework.services
{
    /// <summary>The host's downloads; it reports each file's status changes.</summary>
    public class DownloadManager
    {
        public DownloadService DownloadService { get; } = new DownloadService();

        public event EventHandler<RemoteDownloadStatusEventArgs> DownloadStatusChanged;
    }
}
