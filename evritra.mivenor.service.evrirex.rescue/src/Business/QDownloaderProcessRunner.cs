/*
 * Runs one child process with redirected standard streams and turns its output into events. Two
 * background threads, started in the constructor before any process exists, poll every 500 ms
 * until StartProcess has set the readers. They then read up to 1024 characters at a time and raise
 * OnProcessOutput or OnProcessError for each chunk, while Write feeds lines to standard input.
 * When the process exits, the Exited handler clears the stream fields and raises OnProcessExit,
 * and Dispose sets the flag that ends both reader loops.
 */
using evritra.mivenor.service.evrirex.rescue.manager;
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Security.Principal;

namespace evritra.mivenor.service.evrirex.rescue.Business
{
    /// <summary>
    /// 该类功能：QDownload输出结果管理
    /// </summary>
    class QDownloaderProcessRunner
    {
        /// <summary>
        /// The loop condition of both reader threads; once it is true they leave after the current
        /// read or sleep.
        /// </summary>
        private bool isDisposed;

        #region Process
        /// <summary>
        /// IsRunning: Is the underlying process actually running.
        /// </summary>
        public bool IsProcessRunning
        {
            get
            {
                try
                {
                    // HasExited throws when the process was never started or has been disposed,
                    // and the catch reports those cases as not running.
                    return m_process != null && !m_process.HasExited;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Event handler for handling the process' standard output events.
        /// </summary>
        public event EventHandler<ProcessEventArgs> OnProcessOutput;
        private void FireOnProcessOutputEvent(object sender, ProcessEventArgs e)
        {
            if (this.OnProcessOutput != null)
            {
                this.OnProcessOutput(sender, e);
            }
        }

        /// <summary>
        /// Event handler for handling the process' standard error events.
        /// </summary>
        public event EventHandler<ProcessEventArgs> OnProcessError;
        private void FireOnProcessErrorEvent(object sender, ProcessEventArgs e)
        {
            if (this.OnProcessError != null)
            {
                this.OnProcessError(sender, e);
            }
        }

        /// <summary>
        /// Event handler that notifies the handler when the process has terminated.
        /// </summary>
        public event EventHandler<ProcessEventArgs> OnProcessExit;
        private void FireOnProcessExitEvent(object sender, ProcessEventArgs e)
        {
            if (this.OnProcessExit != null)
            {
                this.OnProcessExit(sender, e);
            }
        }

        private string processFileName = string.Empty; // The process filename that is or was last executed.
        private string processArguments = string.Empty; // The arguments used to start the last command line process.

        private Thread m_outputReaderThread;
        private Thread m_errorReaderThread;
        private Process m_process;
        private StreamWriter inputWriter;
        private TextReader outputReader;
        private TextReader errorReader;
        #endregion

        public QDownloaderProcessRunner()
        {
            m_outputReaderThread = new Thread(new ParameterizedThreadStart(OutputReaderHandler));
            m_outputReaderThread.IsBackground = true; //将其设置成background thread
            m_outputReaderThread.Start();

            m_errorReaderThread = new Thread(new ParameterizedThreadStart(ErrorReaderHandler));
            m_errorReaderThread.IsBackground = true; //将其设置成background thread
            m_errorReaderThread.Start();
        }

        /// <summary>
        /// 启动进程.
        /// 使用 CreateNoWindow 创建无窗口进程.
        /// 重定向标准输入输出进行交互.
        /// </summary> 
        public void StartProcess(string fileName)
        {
            StartProcess(fileName, string.Empty);
        }

        /// <summary>
        /// 启动进程
        /// </summary>
        /// <param name="fileName">可执行文件绝对路径</param>
        /// <param name="arguments">启动参数</param>
        public void StartProcess(string fileName, string arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments);
            // Redirecting the streams requires UseShellExecute to be false, and CreateNoWindow
            // keeps the console hidden.
            startInfo.UseShellExecute = false;
            startInfo.ErrorDialog = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;

            m_process = new Process();
            // Without EnableRaisingEvents the Exited event, and with it OnProcessExit, would never
            // fire.
            m_process.EnableRaisingEvents = true;
            m_process.StartInfo = startInfo;
            m_process.Exited += new EventHandler(m_process_Exited);

            try
            {
                // Start failures are traced and passed on to the caller.
                m_process.Start();
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Failed to start process {0} with arguments {1}", fileName, arguments));
                Trace.WriteLine(e.ToString());
                throw;
            }

            this.processFileName = fileName;
            this.processArguments = arguments;
            inputWriter = m_process.StandardInput;
            // The readers are assigned only after Start succeeds, and the reader threads pick them
            // up on their next poll, within about 500 ms.
            outputReader = TextReader.Synchronized(m_process.StandardOutput);
            errorReader = TextReader.Synchronized(m_process.StandardError);
        }

        /// <summary>
        /// 关闭进程
        /// </summary>
        public void StopProcess()
        {
            if (IsProcessRunning)
            {
                // Process.Kill ends only the cmd.exe process, not programs it launched, so
                // processes named QDowloader are also ended by name.
                m_process.Kill();
                evritra.mivenor.service.evrirex.rescue.common.BrickFlashCommonHelper.KillProcess("QDowloader");
            }

            // Dispose runs even when the process had already exited, so the reader threads are
            // told to stop either way.
            Dispose();
        }

        /// <summary>
        /// Kills the process with the given id and, if asked, blocks until it has exited; it
        /// returns false without killing when the process has already exited, and GetProcessById
        /// throws when no process has that id.
        /// </summary>
        private bool KillProcessByID(int id, bool waitForExit = false)
        {
            using (Process pro = Process.GetProcessById(id))
            {
                if (pro == null || pro.HasExited)
                    return false;
                pro.Kill();

                if (waitForExit)
                    pro.WaitForExit();

                return true;
            }
        }

        /// <summary>
        /// 写入进程标准输入
        /// </summary>
        public void Write(string content)
        {
            // When the process is not running the content is dropped without error; WriteLine adds
            // the newline cmd needs to run the line, and Flush sends it at once.
            if (IsProcessRunning)
            {
                inputWriter.WriteLine(content);
                inputWriter.Flush();
            }
        }

        public void Dispose()
        {
            isDisposed = true;
            if (m_process != null)
            {
                m_process.Exited -= new EventHandler(m_process_Exited);
                m_process.Dispose();
            }
            // Only the references are cleared; the threads themselves end by seeing isDisposed.
            m_outputReaderThread = null;
            m_errorReaderThread = null;
        }

        /// <summary>
        /// 标准输出数据处理，使用线程读取Output
        /// </summary>
        private void OutputReaderHandler(object o)
        {
            while (!isDisposed)
            {
                try
                {
                    // Before StartProcess sets the reader, and after the process exits and the
                    // reader is nulled, each pass only sleeps 500 ms.
                    if (outputReader != null)
                    {
                        int charsposition = 0;
                        char[] buff = new char[1024];  //流数据，写满缓存后会被置换，直到该线程结束
                        do
                        {
                            StringBuilder outputContent = new StringBuilder();
                            // Read blocks until at least one character is available and returns 0
                            // at end of stream; each chunk, including that final empty one, raises
                            // OnProcessOutput, so a chunk can end in the middle of a line.
                            charsposition = outputReader.Read(buff, 0, 1024);
                            outputContent.Append(buff, 0, charsposition);

                            FireOnProcessOutputEvent(this, new ProcessEventArgs(outputContent.ToString()));
                        } while (charsposition > 0);
                    }
                    Thread.Sleep(500);
                }
                catch (Exception ex)
                { 
                }
            }
        }

        /// <summary>
        /// 标准错误进行处理，使用线程读取Error
        /// </summary>
        private void ErrorReaderHandler(object o)
        {
            // Like the output reader, exceptions from a read after the reader was nulled are
            // swallowed so the thread keeps running.
            while (!isDisposed)
            {
                try
                {
                    if (errorReader != null)
                    {
                        int charsposition = 0;
                        char[] buff = new char[1024];  //流数据，写满缓存后会被置换，直到该线程结束
                        do
                        {
                            StringBuilder outputContent = new StringBuilder();
                            charsposition = errorReader.Read(buff, 0, 1024);
                            outputContent.Append(buff, 0, charsposition);
                            this.FireOnProcessErrorEvent(this, new ProcessEventArgs(outputContent.ToString()));
                        } while (charsposition > 0);
                    }
                    Thread.Sleep(500);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Runs when the process ends; nulling the readers makes the reader loops idle, and a read
        /// that then touches a nulled field throws inside their try and is swallowed.
        /// </summary>
        private void m_process_Exited(object sender, EventArgs e)
        {
            this.processFileName = string.Empty;
            this.processArguments = string.Empty;

            inputWriter = null;
            outputReader = null;
            errorReader = null;

            FireOnProcessExitEvent(this, new ProcessEventArgs());
        }
    }

    /// <summary>
    /// 数据传递类
    /// </summary>
    class ProcessEventArgs : EventArgs
    {
        /// <summary>
        /// Empty by default, which is what the exit event carries.
        /// </summary>
        private string content = string.Empty;

        public ProcessEventArgs()
        { }

        public ProcessEventArgs(string content)
        {
            this.content = content;
        }

        public string Content
        {
            get { return this.content; }
        }
    }
}
