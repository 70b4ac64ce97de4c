/*
 * Extracts a downloaded ROM archive into a folder of the same base name with the bundled 7-Zip
 * command-line tool, then reports where the configured flash file lies inside it. UnZip asks 7-Zip
 * for the archive's unpacked total and reuses an existing folder whose file sizes add up to
 * exactly that total. Otherwise it checks free disk space and extracts on a background task. While
 * extraction runs, a one-second timer sums the folder's file sizes to derive UnZipPercent. Results
 * go out through OnUnZipStatusChanged, with the archive path as data on failure and the flash file
 * path on success.
 */
using evritra.mivenor.service.common.log;
using evritra.mivenor.service.common.utilities;
using evritra.mivenor.service.evrirex.rescue.common;
using evritra.mivenor.service.evrirex.rescue.Entity;
using evritra.mivenor.service.evrirex.rescue.Unity;
using evritra.mivenor.service.evrirex.rescue.Unity.Process;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace evritra.mivenor.service.evrirex.rescue.Business
{
    public class BrickFlashUnZip
    {
        /// <summary>
        /// These fields hold one archive's state and are shared by UnZip, the background task, the
        /// timer and Dispose, so a second UnZip on the same instance overwrites the first's paths.
        /// </summary>
        private string zipPath = string.Empty;
        private string unZipFullPath = string.Empty;
        private bool unZipResult = true;
        /// <summary>
        /// Running total filled by GetUnZipSize; the timer resets it to 0 before each sum.
        /// </summary>
        private long unZipSize;
        private long zipTotalSize;
        private System.Timers.Timer m_timer;
        private double percentNum = 0.0;
        private string mbnFilePath = string.Empty;
        /// <summary>
        /// Set by ExecuteUnZip so isRunning and Dispose can reach the running 7-Zip process.
        /// </summary>
        private Process unzipProcess;
        /// <summary>
        /// 1 while a timer tick is measuring the folder, 0 otherwise; an overlapping tick sees 1
        /// and skips.
        /// </summary>
        private long readSizeInterlocked = 0;

        public event EventHandler<UnZipStatusEventArgs> OnUnZipStatusChanged;

        public double UnZipPercent
        {
            get
            {
                return percentNum;
            }
        }

        public string RomPath
        {
            get { return zipPath; }
        }

        public string UnZipPath
        {
            get { return unZipFullPath; }
        }

        /// <summary>
        /// HasExited throws for a process that was never started or whose handle is released, and
        /// the catch turns that into false.
        /// </summary>
        private bool isRunning
        {
            get
            {
                try
                {
                    return unzipProcess != null && !unzipProcess.HasExited;
                }
                catch
                {
                    return false;
                }
            }
        }


        /// <summary>
        /// The timer starts disabled and is enabled only inside the extraction task, which disposes
        /// it and nulls the field, so a later UnZip creates a fresh one.
        /// </summary>
        public BrickFlashUnZip()
        {
            InitTimer();
            m_timer.Enabled = false;
        }

        public void UnZip(RomEntity rom)
        {
            BrickFlashCommonHelper.LoggerInstance.Info(string.Format("evritra.mivenor.service.evrirex.rescue.Business.BrickFlashUnZip.UnZip: '{0}' UnZip Start", rom.downloadFileName));
            // Both paths come from the common ROM save folder, not the entity's own path; for an
            // archive named rom.zip the output folder is rom beside it.
            zipPath = System.IO.Path.Combine(BrickStaticHelper.GetSaveRomPath(), rom.downloadFileName);
            unZipFullPath = System.IO.Path.Combine(BrickStaticHelper.GetSaveRomPath(), System.IO.Path.GetFileNameWithoutExtension(rom.downloadFileName));
            zipTotalSize = GetZipFileContentTotalSize();

            if (zipTotalSize <= 0)
            {
                BrickFlashCommonHelper.LoggerInstance.Info("evritra.mivenor.service.evrirex.rescue.Business.BrickFlashUnZip.UnZip: Get Zip File Length Failed");
                FireUnZipStatusChanged(UnZipStatus.UNZIP_GETSIZE_FAILED, zipPath);
                return;
            }

            if (Directory.Exists(unZipFullPath))
            {
                DirectoryInfo dir = new DirectoryInfo(unZipFullPath);
                // An existing folder whose files add up to exactly the archive's unpacked total is
                // treated as a finished extraction. Any other total deletes it, and a failed
                // delete is only logged before extraction writes over it.
                if (DirSize(dir) != this.zipTotalSize)
                {
                    try
                    {
                        dir.Delete(true);
                    }
                    catch (System.Exception ex)
                    {
                        BrickFlashCommonHelper.LoggerInstance.Warn(string.Format("evritra.mivenor.service.evrirex.rescue.Business.BrickFlashUnZip.UnZip: Delete Already Exists File '{0}' Failed", rom.downloadFileName), ex);
                    }
                }
                else
                {
                    BrickFlashCommonHelper.LoggerInstance.Info(string.Format("evritra.mivenor.service.evrirex.rescue.Business.BrickFlashUnZip.UnZip: '{0}' Already Exists", unZipFullPath));
                    FireFlashFileFound();
                    return;
                }
            }

            // The whole unpacked size must fit in the save folder's free space; for example,
            // 4,000,000,000 bytes needed against 3,500,000,000 free stops here.
            if (zipTotalSize > HardDisk.GetHardDiskFreeSpace((BrickStaticHelper.GetSaveRomPath())))
            {
                BrickFlashCommonHelper.LoggerInstance.Info("evritra.mivenor.service.evrirex.rescue.Business.BrickFlashUnZip.UnZip: Have Not Enough Disk Space");
                FireUnZipStatusChanged(UnZipStatus.UNZIP_NOT_ENOUGH_DISK_SPACE, zipPath);
                return;
            }

            // Extraction runs on a task, so UnZip returns at once and the status event for this
            // path is raised on the task's thread.
            Task.Factory.StartNew(() =>
            {
                BrickFlashCommonHelper.LoggerInstance.Info(string.Format("evritra.mivenor.service.evrirex.rescue.Business.BrickFlashUnZip.UnZip: Execute Unzip For File '{0}'", rom.downloadFileName));

                if (m_timer == null)
                    InitTimer();

                m_timer.Enabled = true;
                unZipResult = ExecuteUnZip();
                if (!unZipResult)
                {
                    BrickFlashCommonHelper.LoggerInstance.Info(string.Format("evritra.mivenor.service.evrirex.rescue.Business.BrickFlashUnZip.UnZip: Execute Unzip Failed For File '{0}'", rom.downloadFileName));

                    try
                    {
                        DirectoryInfo dir = new DirectoryInfo(unZipFullPath);
                        dir.Delete(true);
                    }
                    catch (System.Exception ex)
                    {
                        BrickFlashCommonHelper.LoggerInstance.Warn(string.Format("evritra.mivenor.service.evrirex.rescue.Business.BrickFlashUnZip.UnZip: Delete Already Exists File '{0}' Failed", rom.downloadFileName), ex);
                    }
                    FireUnZipStatusChanged(UnZipStatus.UNZIP_FAILED, zipPath);
                }
                else
                {
                    BrickFlashCommonHelper.LoggerInstance.Info(string.Format("evritra.mivenor.service.evrirex.rescue.Business.BrickFlashUnZip.UnZip: Execute Unzip Success For File '{0}'", rom.downloadFileName));

                    FireFlashFileFound();
                }

                // The task stops and disposes the timer here even when the tick handler has
                // already done so at 100 percent.
                m_timer.Stop();
                m_timer.Dispose();
                m_timer = null;
            });
        }

        /// <summary>
        /// Only when the tracked process is still running does this kill it and pass "7z" to
        /// BrickFlashCommonHelper.KillProcess.
        /// </summary>
        public void Dispose()
        {
            if (isRunning)
            {
                unzipProcess.Kill();
                BrickFlashCommonHelper.KillProcess("7z");
                unzipProcess = null;
            }
        }

        /// <summary>
        /// Lists the archive with "7z l" and reads stdout up to the second line that contains a run
        /// of dashes. The next line is split on spaces and its third token is parsed as the
        /// unpacked byte count. A missing tool or archive, an unparsable token or any exception
        /// gives 0, which UnZip reports as a size failure.
        /// </summary>
        private long GetZipFileContentTotalSize()
        {
            long totalSize = 0;
            try
            {
                using (Process process = new Process())
                {
                    string path7z = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"7z\7z.exe");
                    if (!File.Exists(path7z) || !File.Exists(zipPath))
                        return 0;

                    string CMD = "l \"" + zipPath + "\" -r-";
                    process.StartInfo.FileName = path7z;
                    process.StartInfo.Arguments = CMD;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardInput = true;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    process.StartInfo.CreateNoWindow = true;

                    process.Start();

                    int zipskiplinenum = 0;
                    string line = string.Empty;

                    while (true)
                    {
                        // If the output ends before a second dashed line, ReadLine returns null
                        // and Contains throws; the outer catch turns that into 0.
                        if (process.StandardOutput.ReadLine().Contains("---------"))
                        {
                            zipskiplinenum++;
                            if (zipskiplinenum == 2)
                                break;
                        }
                    }

                    line = process.StandardOutput.ReadLine();

                    if (line.Length > 0)
                    {
                        // Empty tokens are dropped, so for a line of date, time, then 52428800,
                        // the third token gives 52,428,800 bytes; an empty line leaves the total
                        // at 0.
                        string[] str = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        int i = 0;
                        foreach (string s in str)
                        {
                            if (s.ToString().Length > 0)
                            {
                                i++;
                                if (i == 3)
                                {
                                    s.ToString();
                                    if (!long.TryParse(s, out totalSize))
                                        return 0;
                                    break;
                                }
                            }
                        }
                    }

                    process.Close();
                    process.Dispose();
                }
            }
            catch
            {
                return 0;
            }

            return totalSize;
        }

        /// <summary>
        /// Runs "7z x" into unZipFullPath with -y (answer yes), -aoa (overwrite existing files),
        /// -mmt=2 (two threads) and -r- (no recursion), and blocks until the tool exits. A missing
        /// tool or archive, a failing run or any exception gives false.
        /// </summary>
        private bool ExecuteUnZip()
        {
            try
            {
                // The process is also stored in unzipProcess, so Dispose on another thread can
                // kill it during extraction.
                using (Process p = unzipProcess = new Process())
                {
                    string path7z = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"7z\7z.exe");
                    if (!File.Exists(path7z) || !File.Exists(zipPath))
                        return false;

                    string CMD = "x \"" + zipPath + "\" -y -aoa -mmt=2 -r- -o\"" + unZipFullPath + "\"";
                    unzipProcess.StartInfo.FileName = path7z;
                    unzipProcess.StartInfo.Arguments = CMD;
                    unzipProcess.StartInfo.UseShellExecute = false;
                    unzipProcess.StartInfo.RedirectStandardInput = true;
                    unzipProcess.StartInfo.RedirectStandardOutput = true;
                    unzipProcess.StartInfo.RedirectStandardError = true;
                    unzipProcess.StartInfo.CreateNoWindow = true;

                    unzipProcess.Start();

                    // The error pipe is drained in the background and the output read to its end
                    // before the wait, so a full pipe cannot block the tool.
                    unzipProcess.BeginErrorReadLine();
                    string output = unzipProcess.StandardOutput.ReadToEnd();
                    unzipProcess.WaitForExit();
                    // Success is a zero exit code and the text "ok" in the output.
                    bool isSuccess = unzipProcess.ExitCode == 0 && output.ToLower().Contains("ok");
                    unzipProcess.Close();
                    unzipProcess.Dispose();

                    return isSuccess;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Adds into the unZipSize field rather than a local, so the recursive calls' return values
        /// can be ignored and the caller must zero the field first.
        /// </summary>
        private long GetUnZipSize(DirectoryInfo dir)
        {
            foreach (FileInfo file in dir.GetFiles())
            {
                unZipSize += file.Length;
            }

            foreach (DirectoryInfo subDir in dir.GetDirectories())
            {
                GetUnZipSize(subDir);
            }

            return unZipSize;
        }

        /// <summary>
        /// Runs on a thread-pool thread every second. Example: 1,500,000 of 4,000,000 bytes gives
        /// 150,000,000 / 4,000,000 = 37, because the division is on long values, so 37.5 becomes
        /// 37.
        /// </summary>
        private void UnZipPercentTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Lock
            if (Interlocked.CompareExchange(ref readSizeInterlocked, 1, 0) != 0)
                return;
            try
            {
                if (Directory.Exists(unZipFullPath))
                {
                    unZipSize = 0;
                    DirectoryInfo dir = new DirectoryInfo(unZipFullPath);
                    unZipSize = GetUnZipSize(dir);

                    if (zipTotalSize > 0)
                    {
                        percentNum = Math.Round((double)(unZipSize * 100 / zipTotalSize), 0);
                    }
                    else
                    {
                        percentNum = 0;
                    }
                }
                else
                {
                    percentNum = 0;
                }

                // At 100 percent or more the timer stops itself, which keeps a folder already at
                // full size from being walked again each second.
                if (percentNum >= 100.00d)
                {
                    m_timer.Stop();
                    m_timer.Dispose();
                }
            }
            catch (Exception)
            {
                // An IO error while walking a folder that is still being written resets progress
                // to 0 for this tick.
                percentNum = 0;
            }

            // Unlock
            Interlocked.Exchange(ref readSizeInterlocked, 0);
        }

        /// <summary>
        /// Looks up this ROM's flash file and reports it as the unzip's success; a ROM without one
        /// is reported as failed.
        /// </summary>
        private void FireFlashFileFound()
        {
            mbnFilePath = string.Empty;
            // CreateDirectory creates the output folder if it is missing and returns it, so the
            // search always gets a directory; clearing mbnFilePath first keeps an earlier result
            // from being reported.
            GetFlashFile(Directory.CreateDirectory(this.unZipFullPath));
            BrickFlashCommonHelper.LoggerInstance.Info(string.Format("evritra.mivenor.service.evrirex.rescue.Business.BrickFlashUnZip.UnZip: The QDownloader Need mbn File Is '{0}'", mbnFilePath));
            if (string.IsNullOrEmpty(mbnFilePath))
                FireUnZipStatusChanged(UnZipStatus.UNZIP_FAILED, zipPath);
            else
                FireUnZipStatusChanged(UnZipStatus.UNZIP_SUCCESS, mbnFilePath);
        }

        /// <summary>
        /// Handlers run on the calling thread: the caller's thread for early results, the
        /// extraction task's thread otherwise.
        /// </summary>
        private void FireUnZipStatusChanged(UnZipStatus status, object obj)
        {
            if (OnUnZipStatusChanged != null)
            {
                OnUnZipStatusChanged.Invoke(this, new UnZipStatusEventArgs(status, obj));
            }
        }

        /// <summary>
        /// A depth-first search for CommonHelper.MbnFileName that ignores letter case. A match
        /// among a directory's own files ends that directory's search, but its parent still visits
        /// its other subdirectories, so a later match there overwrites mbnFilePath.
        /// </summary>
        private void GetFlashFile(DirectoryInfo dir)
        {
            if (!dir.Exists)
                return;

            // With no configured name the search is skipped and mbnFilePath stays empty.
            if (string.IsNullOrEmpty(CommonHelper.MbnFileName))
                return;

            foreach (FileInfo file in dir.GetFiles())
            {
                if (file.Name.ToLower().Equals(CommonHelper.MbnFileName.ToLower()))
                {
                    mbnFilePath = file.FullName;
                    return;
                }
            }

            foreach (DirectoryInfo subDir in dir.GetDirectories())
            {
                GetFlashFile(subDir);
            }
        }

        /// <summary>
        /// Recursively sums file lengths in a local total, apart from the unZipSize field the timer
        /// uses.
        /// </summary>
        private long DirSize(DirectoryInfo d)
        {
            long size = 0;

            foreach (FileInfo fi in d.GetFiles())
            {
                size += fi.Length;
            }

            foreach (DirectoryInfo di in d.GetDirectories())
            {
                size += DirSize(di);
            }

            return size;
        }

        /// <summary>
        /// Ticks every 1000 ms; AutoReset keeps its default of true, so ticks repeat until the
        /// timer is stopped.
        /// </summary>
        private void InitTimer()
        {
            m_timer = new System.Timers.Timer(1000);
            m_timer.Elapsed += new ElapsedEventHandler(UnZipPercentTimerElapsed);
        }
    }

    /// <summary>
    /// Data holds the archive path on failure and the flash file path on success; the one-argument
    /// constructor leaves it null.
    /// </summary>
    public class UnZipStatusEventArgs : EventArgs
    {
        private UnZipStatus m_status;
        private object m_data;

        public UnZipStatus Status
        {
            get { return m_status; }
        }

        public object Data
        {
            get { return m_data; }
        }

        public UnZipStatusEventArgs(UnZipStatus status)
        {
            m_status = status;
        }

        public UnZipStatusEventArgs(UnZipStatus status, object obj)
        {
            m_status = status;
            m_data = obj;
        }
    }

}
