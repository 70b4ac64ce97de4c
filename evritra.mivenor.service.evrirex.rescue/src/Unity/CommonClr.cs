/*
 * Offers static helpers to end a running process by name and to keep files open between calls,
 * plus a lazily created shared instance that carries a file path. Held streams live in a static
 * dictionary keyed by the path string, so a call with true stores a stream and a later call with
 * false for the same string takes it out and closes it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;

namespace evritra.mivenor.service.evrirex.rescue.Unity
{
	public class CommonClr
	{
        [DllImport("User32.dll", EntryPoint = "GetWindowThreadProcessId", CharSet = CharSet.Auto)]
        public static extern int GetWindowThreadProcessId(IntPtr hwnd, out int ID);

        /// <summary>
        /// Together with the double-checked lock below, volatile ensures at most one instance is
        /// created and that other threads see it fully built.
        /// </summary>
        private static volatile CommonClr _instance = null;
        private static readonly object lockHelper = new object();

        private CommonClr() { }

        public static CommonClr Instance()
        {
            if (_instance == null)
            {
                lock (lockHelper)
                {
                    if (_instance == null)
                        _instance = new CommonClr();
                }
            }
            return _instance;
        }
        public string FlashFileFullPath { get; set; }

        public static bool KillTargetProcess(string strProcessName)
        {
            try
            {
                // Process names are lowercased but the argument is not, so only a lowercase
                // argument can match; only the first match is killed, and any exception returns
                // false.
                System.Diagnostics.Process process = System.Diagnostics.Process.GetProcesses().ToList<System.Diagnostics.Process>().Find(p => p.ProcessName.ToLower() == strProcessName);
                if (process != null)
                {
                    process.Kill();
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        private static readonly Dictionary<string, FileStream> heldFiles = new Dictionary<string, FileStream>();

        /// <summary>
        /// Returns false when the file is missing or cannot be opened, so it is not held.
        /// </summary>
        public static bool HoldFile(bool IsHold, string strFilePath)
        {
            try
            {
                if (!File.Exists(strFilePath))
                {
                    return false;
                }
                // With IsHold true this stream stays open in heldFiles, so others can still read the
                // file but cannot write to it until HoldFile(false) closes it.
                FileStream fsHold;
                // An already held stream is removed first, so true keeps a single stream per path
                // and false closes it; for a path not yet held, false opens the file and closes it
                // at once and still returns true.
                if (heldFiles.TryGetValue(strFilePath, out fsHold))
                    heldFiles.Remove(strFilePath);
                else
                    fsHold = new FileStream(strFilePath, FileMode.Open);

                if (!IsHold)
                {
                    fsHold.Close();
                }
                else
                {
                    heldFiles[strFilePath] = fsHold;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
