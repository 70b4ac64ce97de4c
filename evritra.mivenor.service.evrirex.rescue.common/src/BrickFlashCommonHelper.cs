/*
 * Static helpers give access to the shared log instance, end every running process with a given
 * name, and open Windows Explorer at a file or folder. Both process helpers catch and ignore
 * failures, so callers get no error back.
 */
using System;
using System.Diagnostics;
using evritra.mivenor.service.common.log;
using System.IO;

namespace evritra.mivenor.service.evrirex.rescue.common
{
    public class BrickFlashCommonHelper
    {
        public static LogHelper LoggerInstance
        {
            get
            {
                return LogHelper.LogInstance;
            }
        }

        public static void KillProcess(string processName)
        {
            Process[] processes = Process.GetProcessesByName(processName);

            if (processes != null)
            {
                foreach (Process process in processes)
                {
                    try
                    {
                        // Each process is killed in its own try, so a process that has already
                        // exited or cannot be ended does not stop the rest.
                        process.Kill();
                    }
                    catch
                    {
                    }
                }
            }
        }

        public static void OpenFileExplorer(string filePath)
        {
            try
            {
                // An existing file is selected in its folder. Any other path is treated as a file
                // path and its parent folder is opened, so C:\a\b.txt opens C:\a.
                if (File.Exists(filePath))
                {
                    Process.Start("Explorer", "/e,/select,\"" + filePath + "\"");
                }
                else
                {
                    Process.Start("Explorer", "/e,\"" + Path.GetDirectoryName(filePath) + "\"");
                }
            }
            catch(Exception)
            {
            }
        }

    }
}
