using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using evritra.mivenor.service.common.log;
using evritra.mivenor.service.framework.download.DownloadUnity;

namespace evritra.mivenor.service.framework.download
{
    /// <summary>One file to download: from downloadUrl into saveLocalPath, through tempFileName.</summary>
    public abstract class AbstractDownloadInfo
    {
        public string downloadUrl { get; set; }
        public string downloadFileName { get; set; }
        public string tempFileName { get; set; }
        public string saveLocalPath { get; set; }
        public long downloadFileSize { get; set; }
        public long downloadedSize { get; set; }
        public string downloadMD5 { get; set; }
        public DownloadStatus downloadStatus { get; set; }
    }

    public abstract class AbstractDownloadController
    {
        /// <summary>Told of every status change of a download.</summary>
        public Action<AbstractDownloadInfo> DownloadStatusChanged { get; set; }

        public abstract void Start(AbstractDownloadInfo info);

        public abstract void Stop(AbstractDownloadInfo info);

        /// <summary>Stops every running download.</summary>
        public abstract void Stop();

        public abstract void Delete(AbstractDownloadInfo info);

        protected void Report(AbstractDownloadInfo info, DownloadStatus status)
        {
            info.downloadStatus = status;
            DownloadStatusChanged?.Invoke(info);
        }
    }
}

namespace evritra.mivenor.service.framework.download.DownloadControllerImpl
{
    /// <summary>
    /// Downloads over HTTP on a worker task: a temp file already there is resumed with a Range
    /// request, the finished file is checked against its MD5 and then renamed to its final name.
    /// </summary>
    public class GeneralDownloadController : AbstractDownloadController
    {
        private readonly ConcurrentDictionary<AbstractDownloadInfo, CancellationTokenSource> running = new ConcurrentDictionary<AbstractDownloadInfo, CancellationTokenSource>();

        public override void Start(AbstractDownloadInfo info)
        {
            CancellationTokenSource cts = new CancellationTokenSource();
            if (!running.TryAdd(info, cts))
            {
                return;
            }
            Task.Run(() =>
            {
                try
                {
                    Download(info, cts.Token);
                }
                catch (Exception ex)
                {
                    LogHelper.LogInstance.Error("Download of " + info.downloadUrl + " failed: " + ex);
                    Report(info, cts.IsCancellationRequested ? DownloadStatus.Stop : DownloadStatus.Error);
                }
                finally
                {
                    running.TryRemove(info, out _);
                }
            });
        }

        private void Download(AbstractDownloadInfo info, CancellationToken ct)
        {
            Directory.CreateDirectory(info.saveLocalPath);
            string temp = Path.Combine(info.saveLocalPath, info.tempFileName);
            long have = File.Exists(temp) ? new FileInfo(temp).Length : 0;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(info.downloadUrl);
            if (have > 0)
            {
                request.AddRange(have);
            }
            Report(info, DownloadStatus.Downloading);
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream source = response.GetResponseStream())
            using (FileStream target = new FileStream(temp, response.StatusCode == HttpStatusCode.PartialContent ? FileMode.Append : FileMode.Create))
            {
                have = target.Position;
                info.downloadFileSize = have + response.ContentLength;
                byte[] buffer = new byte[81920];
                int read;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (ct.IsCancellationRequested)
                    {
                        Report(info, DownloadStatus.Stop);
                        return;
                    }
                    target.Write(buffer, 0, read);
                    info.downloadedSize = target.Position;
                }
            }
            Report(info, DownloadStatus.CheckMd5File);
            if (!string.IsNullOrEmpty(info.downloadMD5) && !info.downloadMD5.Equals(evritra.mivenor.service.common.utilities.GlobalFun.GetMd5Hash(temp), StringComparison.OrdinalIgnoreCase))
            {
                File.Delete(temp);
                Report(info, DownloadStatus.Error);
                return;
            }
            string final = Path.Combine(info.saveLocalPath, info.downloadFileName);
            File.Delete(final);
            File.Move(temp, final);
            Report(info, DownloadStatus.Complete);
        }

        public override void Stop(AbstractDownloadInfo info)
        {
            if (running.TryGetValue(info, out CancellationTokenSource cts))
            {
                cts.Cancel();
            }
        }

        public override void Stop()
        {
            foreach (CancellationTokenSource cts in running.Values)
            {
                cts.Cancel();
            }
        }

        public override void Delete(AbstractDownloadInfo info)
        {
            Stop(info);
            File.Delete(Path.Combine(info.saveLocalPath, info.tempFileName));
            File.Delete(Path.Combine(info.saveLocalPath, info.downloadFileName));
        }
    }
}
