/*
 * Checks a ROM's download folder before handing the ROM to a download controller, so a file
 * already finished on disk is reported complete without downloading it again. StartDownload first
 * checks the final file by size and MD5 and deletes it if either differs. It then checks the
 * temporary file and renames it into place when it matches, and only otherwise calls the
 * controller's Start. Controller status changes pass through FireDownloadStatusChanged, which
 * rewrites them to Stop once StopDownload has run and hands each change to every subscriber.
 */
using evritra.mivenor.service.common.utilities;
using evritra.mivenor.service.framework.download;
using evritra.mivenor.service.framework.download.DownloadControllerImpl;
using evritra.mivenor.service.framework.download.DownloadUnity;
using evritra.mivenor.service.evrirex.rescue.common;
using evritra.mivenor.service.evrirex.rescue.Entity;
using evritra.mivenor.service.evrirex.rescue.Unity;
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace evritra.mivenor.service.evrirex.rescue.Business
{
    public class BrickFlashRomDownload
    {
        /// <summary>
        /// Guard for StopDownload, read and written only through Interlocked: 1 while a stop is
        /// running, 0 otherwise.
        /// </summary>
        private long lockDownloadStop;
        private readonly object locker = new object();
        /// <summary>
        /// Created lazily by the controller property; Dispose stops it and sets it back to null.
        /// </summary>
        private AbstractDownloadController m_controller;
        /// <summary>
        /// Double-checked creation: the outer null test skips the lock on most reads, and the inner
        /// test under the lock keeps two threads from each creating a GeneralDownloadController.
        /// </summary>
        private AbstractDownloadController controller
        {
            get
            {
                if (m_controller == null)
                {
                    lock (locker)
                    {
                        if (m_controller == null)
                            m_controller = new GeneralDownloadController();
                    }
                }

                return m_controller;
            }
        }

        public event EventDownloadStatusChanged OnDownloadStatusChanged;

        public BrickFlashRomDownload()
        {
            // Reading the property here creates the controller, and its status changes are routed
            // through FireDownloadStatusChanged, so the Stop override and per-handler error
            // logging apply to them.
            controller.DownloadStatusChanged = this.FireDownloadStatusChanged;
        }

        public void StartDownload(RomEntity rom)
        {
            // Clears the flag set by StopDownload, so statuses from this run are reported as they
            // are rather than forced to Stop.
            IsStoped = false;
            string downloadFileFullName = System.IO.Path.Combine(rom.saveLocalPath, rom.downloadFileName);
            if (File.Exists(downloadFileFullName))
            {
                BrickFlashCommonHelper.LoggerInstance.Info(string.Format("evritra.mivenor.service.evrirex.rescue.Business.BrickFlashRomDownload.StartDownload: '{0}' Already Exists", rom.downloadFileName));
                FileInfo fileInfo = new FileInfo(downloadFileFullName);
                long fileLength = fileInfo.Length;
                // A size of zero or less counts as unknown and is filled from a HEAD request and
                // stored on the entity, where the temporary-file check also reads it;
                // GetHttpLength gives 0 on failure, so then only an empty local file matches.
                if (rom.downloadFileSize <= 0)
                    rom.downloadFileSize = this.GetHttpLength(rom.downloadUrl);
                // Both size and MD5 must match to skip the download; the hash comparison ignores
                // case, so digests differing only in letter case still match.
                if (fileLength == rom.downloadFileSize)
                {
                    BrickFlashCommonHelper.LoggerInstance.Info(string.Format("evritra.mivenor.service.evrirex.rescue.Business.BrickFlashRomDownload.StartDownload: '{0}' Size Equals DownloadFileSize", rom.downloadFileName));

                    BrickFlashCommonHelper.LoggerInstance.Info(string.Format("evritra.mivenor.service.evrirex.rescue.Business.BrickFlashRomDownload.StartDownload: '{0}' MD5 Check Start", rom.downloadFileName));
                    if (rom.downloadMD5.Equals(GlobalFun.GetMd5Hash(downloadFileFullName), StringComparison.CurrentCultureIgnoreCase))
                    {
                        BrickFlashCommonHelper.LoggerInstance.Info(string.Format("evritra.mivenor.service.evrirex.rescue.Business.BrickFlashRomDownload.StartDownload: '{0}' MD5 Check Success", rom.downloadFileName));
                        rom.downloadStatus = DownloadStatus.Complete;
                        this.FireDownloadStatusChanged(rom);
                        return;

                    }
                    else
                    {
                        BrickFlashCommonHelper.LoggerInstance.Info(string.Format("evritra.mivenor.service.evrirex.rescue.Business.BrickFlashRomDownload.StartDownload: '{0}' MD5 Check Failed", rom.downloadFileName));
                    }
                }

                // Reached when the size differs or the MD5 check fails; if the stale file cannot
                // be deleted, the method returns here without downloading or firing any status.
                try
                {
                    BrickFlashCommonHelper.LoggerInstance.Info(string.Format("evritra.mivenor.service.evrirex.rescue.Business.BrickFlashRomDownload.StartDownload: '{0}' MD5 Check Failed, Then Delete The File Start", rom.downloadFileName));
                    System.IO.File.Delete(downloadFileFullName);
                    BrickFlashCommonHelper.LoggerInstance.Info(string.Format("evritra.mivenor.service.evrirex.rescue.Business.BrickFlashRomDownload.StartDownload: '{0}' MD5 Check Failed, Then Delete The File Success", rom.downloadFileName));
                }
                catch (Exception ex)
                {
                    BrickFlashCommonHelper.LoggerInstance.Error(string.Format("evritra.mivenor.service.evrirex.rescue.Business.BrickFlashRomDownload.StartDownload: '{0}' MD5 Check Failed, Delete The File Failed", rom.downloadFileName), ex);
                    return;
                }

            }

            // The temporary file counts as finished only with the expected size and MD5; it is
            // then renamed to the final name and the method returns even if the rename fails. A
            // non-matching temporary file is left in place for the controller.
            string tempDownloadFileFullName = System.IO.Path.Combine(rom.saveLocalPath, rom.tempFileName);
            if (File.Exists(tempDownloadFileFullName))
            {
                BrickFlashCommonHelper.LoggerInstance.Info(string.Format("evritra.mivenor.service.evrirex.rescue.Business.BrickFlashRomDownload.StartDownload: '{0}' Already Exists", rom.tempFileName));
                FileInfo fileInfo = new FileInfo(tempDownloadFileFullName);
                if (fileInfo.Length == rom.downloadFileSize && rom.downloadMD5.Equals(GlobalFun.GetMd5Hash(tempDownloadFileFullName), StringComparison.CurrentCultureIgnoreCase))
                {
                    try
                    {
                        BrickFlashCommonHelper.LoggerInstance.Info(string.Format("evritra.mivenor.service.evrirex.rescue.Business.BrickFlashRomDownload.StartDownload: '{0}' Download Finished And The MD5 Check Success", rom.tempFileName));
                        BrickFlashCommonHelper.LoggerInstance.Info(string.Format("evritra.mivenor.service.evrirex.rescue.Business.BrickFlashRomDownload.StartDownload: Rename '{0}' To '{1}' Start", rom.tempFileName, rom.downloadFileName));
                        fileInfo.MoveTo(downloadFileFullName);
                        BrickFlashCommonHelper.LoggerInstance.Info(string.Format("evritra.mivenor.service.evrirex.rescue.Business.BrickFlashRomDownload.StartDownload: Rename '{0}' To '{1}' Success", rom.tempFileName, rom.downloadFileName));
                        rom.downloadStatus = DownloadStatus.Complete;
                        this.FireDownloadStatusChanged(rom);
                    }
                    catch(Exception ex)
                    {
                        BrickFlashCommonHelper.LoggerInstance.Error(string.Format("evritra.mivenor.service.evrirex.rescue.Business.BrickFlashRomDownload.StartDownload: Rename '{0}' To '{1}' Failed", rom.tempFileName, rom.downloadFileName), ex);
                    }

                    return;
                }
            }

            // Exceptions from Start are logged and not rethrown, so the caller gets no exception
            // from a failed download.
            try
            {
                BrickFlashCommonHelper.LoggerInstance.Info(string.Format("evritra.mivenor.service.evrirex.rescue.Business.BrickFlashRomDownload.StartDownload: '{0}' Download Start", rom.downloadFileName));
                this.controller.Start(rom);
                BrickFlashCommonHelper.LoggerInstance.Info(string.Format("evritra.mivenor.service.evrirex.rescue.Business.BrickFlashRomDownload.StartDownload: '{0}' Download End", rom.downloadFileName));
            }
            catch (Exception ex)
            {
                BrickFlashCommonHelper.LoggerInstance.Error(string.Format("evritra.mivenor.service.evrirex.rescue.Business.BrickFlashRomDownload.StartDownload: '{0}' Download Failed", rom.downloadFileName), ex);
            }
        }

        /// <summary>
        /// Set by StopDownload and cleared by StartDownload; while true, FireDownloadStatusChanged
        /// reports every status as Stop.
        /// </summary>
        private bool IsStoped = false;
        public void StopDownload(RomEntity rom)
        {
            // Set before the guard, so a call that returns early because another stop is running
            // still forces later statuses to Stop.
            IsStoped = true;

            // A nonzero flag means another StopDownload is inside its try block, so this call
            // skips the controller; the finally block resets the flag even when Stop throws.
            if (Interlocked.Read(ref lockDownloadStop) != 0)
                return;

            Interlocked.Exchange(ref lockDownloadStop, 1);
            try
            {
                BrickFlashCommonHelper.LoggerInstance.Info(string.Format("evritra.mivenor.service.evrirex.rescue.Business.BrickFlashRomDownload.StopDownload: '{0}' Download Stop Begin", rom.downloadFileName));
                this.controller.Stop(rom);
                BrickFlashCommonHelper.LoggerInstance.Info(string.Format("evritra.mivenor.service.evrirex.rescue.Business.BrickFlashRomDownload.StopDownload: '{0}' Download Stop Success", rom.downloadFileName));
            }
            catch (Exception ex)
            {
                BrickFlashCommonHelper.LoggerInstance.Error(string.Format("evritra.mivenor.service.evrirex.rescue.Business.BrickFlashRomDownload.StopDownload: '{0}' Download Stop Failed", rom.downloadFileName), ex);
            }
            finally
            {
                Interlocked.Exchange(ref lockDownloadStop, 0);
            }
        }

        /// <summary>
        /// Any exception from the controller's Delete is swallowed, so the caller cannot tell
        /// whether the delete succeeded.
        /// </summary>
        public void DeleteDownload(RomEntity rom)
        {
            try
            {
                controller.Delete(rom);
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Stops the controller without naming a ROM and drops the reference; a later read of the
        /// controller property creates a new GeneralDownloadController.
        /// </summary>
        public void Dispose()
        {
            if (m_controller != null)
            {
                m_controller.Stop();
                m_controller = null;
            }
        }

        /// <summary>
        /// Each handler runs in its own try block, so a throwing subscriber is logged and the rest
        /// still run. The info is passed on with an as cast, so an info that is not a RomEntity
        /// reaches handlers as null.
        /// </summary>
        private void FireDownloadStatusChanged(AbstractDownloadInfo downloadInfo)
        {
            if (IsStoped && downloadInfo != null)
            {
                // The status is written onto the info object itself, so the caller's entity also
                // ends up holding Stop.
                downloadInfo.downloadStatus = evritra.mivenor.service.framework.download.DownloadUnity.DownloadStatus.Stop;
            }
            if (this.OnDownloadStatusChanged != null)
            {
                foreach (var d in this.OnDownloadStatusChanged.GetInvocationList())
                {
                    try
                    {
                        ((EventDownloadStatusChanged)d).Invoke(downloadInfo as RomEntity);
                    }
                    catch (Exception ex)
                    {
                        BrickFlashCommonHelper.LoggerInstance.Error("evritra.mivenor.service.evrirex.rescue.Business.BrickFlashRomDownload.FireDownloadStatusChanged: Execute Download Status Changed Event Exception", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the server for the size with a HEAD request and a 5000 ms timeout. Only a 200
        /// response yields ContentLength, which is -1 when no length header is sent; other statuses
        /// and any exception give 0.
        /// </summary>
        private long GetHttpLength(string url)
        {
            long length = 0;

            try
            {
                var req = (HttpWebRequest)WebRequest.CreateDefault(new Uri(url));
                req.Method = "HEAD";
                req.Timeout = 5000;
                var res = (HttpWebResponse)req.GetResponse();

                if (res.StatusCode == HttpStatusCode.OK)
                {
                    length = res.ContentLength;
                }

                res.Close();

                return length;
            }
            catch (WebException)
            {
                return 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
