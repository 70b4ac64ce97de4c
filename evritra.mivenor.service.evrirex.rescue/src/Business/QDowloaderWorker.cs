/*
 * Starts the external downloader by writing one command line into the cmd session owned by a
 * QDownloadAdaper, and relays that adapter's parsed status events to its own subscribers.
 * Constructing the worker already starts cmd.exe; Execute launches the tool in it, Stop ends the
 * tool and clears the adapter's buffered output, and Dispose detaches and shuts the session down.
 */
using System;
using System.IO;
using evritra.mivenor.service.evrirex.rescue.Unity;

namespace evritra.mivenor.service.evrirex.rescue.Business
{
    /// <summary>
    /// 该类函数种类:提供QDownloader交互
    /// </summary>
    public class QDowloaderWorker
    {
        public event EventHandler<QDownloaderResultArgs> OnQDownloaderStatusChanged;

        private readonly string qdownloaderPath = 
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "QDowloader\\QDowloader.exe");

        private QDownloadAdaper m_adaper;
        private string mbnPath = string.Empty;

        /// <summary>
        /// 构造
        /// </summary>
        public QDowloaderWorker()
        {
            m_adaper = new QDownloadAdaper();
            m_adaper.OnQDownloaderStatusChanged += new EventHandler<QDownloaderResultArgs>(FireQDownloaderStatusChanged);
        }

        /// <summary>
        /// 启动QDownloaData下载
        /// </summary>
        public void Execute(string filePath)
        {

            mbnPath = filePath;
            // Quotes and line breaks are removed so the path cannot close its quotes or end the
            // line and start a second command in the cmd session; a null path becomes an empty
            // quoted argument, while mbnPath keeps the unmodified value for Stop.
            string safePath = (filePath ?? string.Empty).Replace("\"", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);
            m_adaper.Execute(string.Format("\"{0}\" EvritraMIVENOR \"{1}\" HIDEGUI", qdownloaderPath, safePath));
        }

        public void Stop()
        {
            CommonClr.KillTargetProcess("qdowloader");
            CommonClr.HoldFile(false, mbnPath);
            m_adaper.Stop();
        }

        public void Dispose()
        {
            if (m_adaper != null)
            {
                // Removing a newly created delegate works because delegates with the same target
                // and method compare equal.
                m_adaper.OnQDownloaderStatusChanged -= new EventHandler<QDownloaderResultArgs>(FireQDownloaderStatusChanged);
                m_adaper.Dispose();
                m_adaper = null;
            }
        }

        private void FireQDownloaderStatusChanged(object sender, QDownloaderResultArgs e)
        {
            if (OnQDownloaderStatusChanged != null)
            {
                // The adapter is passed on as the sender, not this worker.
                OnQDownloaderStatusChanged(sender, e);
            }
        }
    }
}
