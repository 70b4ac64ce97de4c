/*
 * Turns the text output of a hidden cmd.exe session into typed flashing status events. The
 * constructor starts cmd.exe through a QDownloaderProcessRunner, whose reader threads append
 * output chunks to a shared buffer and signal an AutoResetEvent. A background analysis thread
 * wakes on each signal, splits the buffer into CRLF lines, maps recognised status lines to
 * QDownloaderResult values and raises OnQDownloaderStatusChanged. lockContent guards the buffer,
 * the last reported line and the disposed flag across these threads, and Dispose, also reached on
 * process exit, stops cmd.exe and wakes the analysis thread so it can end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using evritra.mivenor.service.evrirex.rescue.Unity;
using System.IO;
using System.Threading;
using System.Text.RegularExpressions;

namespace evritra.mivenor.service.evrirex.rescue.Business
{
    /// <summary>
    /// 该类函数种类: QDownload的适配器
    /// {注:该类是实现QDownload外部进程交互的接口,外部流程与QDownloadWorker QDownloadAdaper QDownloaderProcessRunner交互}
    /// </summary>
    public class QDownloadAdaper : IDisposable
    {
        /// <summary>
        /// Raised on the analysis thread while lockContent is held, so new output is not buffered
        /// until the handlers return.
        /// </summary>
        public event EventHandler<QDownloaderResultArgs> OnQDownloaderStatusChanged;

        private QDownloaderProcessRunner m_runner;
        private StringBuilder m_contentBuilder;
        /// <summary>
        /// Signalled on every output chunk and on Dispose; the analysis thread sleeps on it between
        /// bursts and releases it when it ends.
        /// </summary>
        private AutoResetEvent m_contentAutoResetEvent;
        private Thread responseHandlerThread;
        private bool isDispose;

        #region QDownload返回的字符串
        private readonly string configValid = "Status=status_flash_config_valid";
        private readonly string configInvalid = "Status=status_flash_config_invalid";

        private readonly string waitDut = "Status=status_flash_wait_dut";

        private readonly string conntected = "Status=status_flash_dut_connected";

        private readonly string downloadStart = "Status=status_flash_download_start";
        private Regex downloadPercentRegex = new Regex(@"Status=status_flash_download_percent_\d{1,3}.\d{2}");
        private readonly string downloadSuccess = "Status=status_flash_download_success";
        private readonly string downloadFailed = "Status=status_flash_download_failed";
        private Regex downloadErrorCodeRegex = new Regex(@"Status=status_flash_download_errcode_\d+");
        private readonly string downloadFinish = "Status=status_flash_download_end";

        #endregion

        /// <summary>
        /// Last status line reported; an equal line is skipped, so a repeated status is raised once
        /// until a different one arrives or Stop resets this.
        /// </summary>
        private string oldContent = string.Empty;
        //对contentBuilder进行线程保护
        private object lockContent = new object();

        /// <summary>
        /// 构造
        /// </summary>
        public QDownloadAdaper()
        {
            m_runner = new QDownloaderProcessRunner();
            m_contentBuilder = new StringBuilder();
            m_contentAutoResetEvent = new AutoResetEvent(false);

            // cmd.exe is started by full path from the system directory, and Execute writes
            // commands into this session rather than starting the downloader itself.
            string exePath = Path.Combine(Environment.SystemDirectory, "cmd.exe");
            m_runner.StartProcess(exePath);

            m_runner.OnProcessOutput += new EventHandler<ProcessEventArgs>(FireProcessOutPut);
            m_runner.OnProcessError += new EventHandler<ProcessEventArgs>(FireProcessError);
            m_runner.OnProcessExit += new EventHandler<ProcessEventArgs>(FireProcessExit);

            responseHandlerThread = new Thread(AnalysisOutputContent);
            responseHandlerThread.IsBackground = true; //将其设置成background thread
            responseHandlerThread.Start();
        }

        /// <summary>
        /// Clearing the buffer stops leftover text from a previous run being parsed again, and
        /// clearing oldContent lets the next run's first status be raised even when it equals the
        /// last run's final one.
        /// </summary>
        public void Stop()
        {
            lock (lockContent)
            {
                m_contentBuilder.Clear();
                oldContent = string.Empty;
            }
        }

        public void Execute(string cmd)
        {
            this.m_runner.Write(cmd);
        }

        public void Dispose()
        {
            if (m_runner != null)
            {
                // StopProcess also disposes the runner, ending its reader threads; the handlers
                // are then detached and the field nulled so this part runs only once.
                m_runner.StopProcess();
                if (m_runner != null)
                {
                    m_runner.OnProcessOutput -= new EventHandler<ProcessEventArgs>(FireProcessOutPut);
                    m_runner.OnProcessError -= new EventHandler<ProcessEventArgs>(FireProcessError);
                    m_runner.OnProcessExit -= new EventHandler<ProcessEventArgs>(FireProcessExit);

                    m_runner = null;
                }
            }

            lock (lockContent)
            {
                // The flag stops anyone signalling the event after the analysis thread may have
                // disposed it, and this last signal wakes that thread so it sees the flag and
                // leaves its loop.
                if (!isDispose)
                {
                    isDispose = true;
                    m_contentAutoResetEvent.Set();
                }
            }
        }

        /// <summary>
        /// Core文本数据返回
        /// </summary>
        private void FireProcessOutPut(object sender, ProcessEventArgs args)
        {
            lock (lockContent)
            {
                m_contentBuilder.Append(args.Content);
                if (!isDispose)
                    m_contentAutoResetEvent.Set();    //数据发生了变化
            }
        }

        private void FireProcessError(object sender, ProcessEventArgs args)
        {

        }

        //数据异常退出
        private void FireProcessExit(object sender, ProcessEventArgs args)
        {
            // Process exit runs the same teardown as an explicit Dispose, on the thread that
            // raised the exit event.
            Dispose();
        }

        /// <summary>
        /// 对数据进行分析
        /// </summary>
        private void AnalysisOutputContent()
        {
            while (true)
            {
                if (isDispose)
                    break;
                // An AutoResetEvent lets one wait through per signal, so several chunks that
                // arrive while a pass is running collapse into the next single pass.
                m_contentAutoResetEvent.WaitOne();

                lock (lockContent)
                {
                    if (m_contentBuilder != null)
                    {
                        // The whole buffer is re-split on each pass; because only the text from
                        // the last CRLF onward is kept below, complete lines are parsed once and a
                        // partial line is re-checked until its CRLF arrives.
                        string[] chars = m_contentBuilder.ToString().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string str in chars)
                        {
                            QDownloaderResult qDownloadInfo = CheckData(str);

                            if (qDownloadInfo != null)
                            {
                                if (oldContent.Equals(str))
                                    continue;

                                oldContent = str;
                                if (OnQDownloaderStatusChanged != null)
                                {
                                    OnQDownloaderStatusChanged(this, new QDownloaderResultArgs(qDownloadInfo));
                                }
                            }
                        }
                    }

                    //清除缓存
                    int nIndex = m_contentBuilder.ToString().LastIndexOf("\r\n");
                    // Example: buffer "A\r\nB\r\npar" gives nIndex 4, and Remove(0, 4) leaves
                    // "\r\npar", so a following chunk "t\r\n" completes "part" without A or B
                    // being seen again; when the only CRLF is at index 0, nothing is removed.
                    if (nIndex > 0)
                    {
                        m_contentBuilder.Remove(0, nIndex);
                    }
                }
            }

            // The event is released once the loop no longer waits on it; Dispose and the output
            // handler stop signalling it once isDispose is set.
            lock (lockContent)
            {
                m_contentAutoResetEvent.Dispose();
            }
        }

        /// <summary>
        /// Tests one line against the known statuses in order and returns a new result, or null for
        /// any other line, which the analysis loop ignores. The fixed statuses must equal the whole
        /// line, while the two patterns take the text after the last underscore as the value, e.g.
        /// "Status=status_flash_download_percent_45.50" gives "45.50" and
        /// "Status=status_flash_download_errcode_12" gives "12", both as strings.
        /// </summary>
        private QDownloaderResult CheckData(string str)
        {
            QDownloaderResult qdownloadinfo = new QDownloaderResult();
            if (configValid.Equals(str))
            {
                qdownloadinfo.BrickFlashStatus = BrickFlashStatus.ConfigValid;
                return qdownloadinfo;
            }
            if (configInvalid.Equals(str))
            {
                qdownloadinfo.BrickFlashStatus = BrickFlashStatus.ConfigInvalid;
                return qdownloadinfo;
            }

            if (waitDut.Equals(str))
            {
                qdownloadinfo.BrickFlashStatus = BrickFlashStatus.WaitDut;
                return qdownloadinfo;
            }

            if (conntected.Equals(str))
            {
                qdownloadinfo.BrickFlashStatus = BrickFlashStatus.Conntected;
                return qdownloadinfo;
            }

            if (downloadStart.Equals(str))
            {
                qdownloadinfo.BrickFlashStatus = BrickFlashStatus.DownloadStart;
                return qdownloadinfo;
            }

            if (downloadPercentRegex.IsMatch(str))
            {
                qdownloadinfo.BrickFlashStatus = BrickFlashStatus.DownloadPercent;
                qdownloadinfo.BrickFlashValue = str.Substring(str.LastIndexOf('_')+1);
                return qdownloadinfo;
            }

            if (downloadSuccess.Equals(str))
            {
                qdownloadinfo.BrickFlashStatus = BrickFlashStatus.DownlloadSuccess;
                return qdownloadinfo;
            }

            if (downloadFailed.Equals(str))
            {
                qdownloadinfo.BrickFlashStatus = BrickFlashStatus.DownloadFailed;
                return qdownloadinfo;
            }

            if (downloadErrorCodeRegex.IsMatch(str))
            {
                qdownloadinfo.BrickFlashStatus = BrickFlashStatus.DownloadErrorCode;
                qdownloadinfo.BrickFlashValue = str.Substring(str.LastIndexOf('_') + 1);
                return qdownloadinfo;
            }

            if (downloadFinish.Equals(str))
            {
                qdownloadinfo.BrickFlashStatus = BrickFlashStatus.DownloadFinish;
                return qdownloadinfo;
            }

            return null;
        }
    }

    public class QDownloaderResultArgs : EventArgs
    {
        private QDownloaderResult m_QDownloaderResult;

        public QDownloaderResultArgs(QDownloaderResult qdownloaderresult)
        {
            this.m_QDownloaderResult = qdownloaderresult;
        }

        public QDownloaderResult Result
        {
            get { return this.m_QDownloaderResult; }
        }
    }

    public class QDownloaderResult
    {
        /// <summary>
        /// quectel配置文件状态
        /// </summary>
        public BrickFlashStatus BrickFlashStatus
        {
            get;
            set;
        }

        /// <summary>
        /// Set only for percentage and error-code statuses, holding the text after the last
        /// underscore; null for every other status.
        /// </summary>
        public object BrickFlashValue
        {
            get;
            set;
        }
    }
}
