using System;
using System.Diagnostics;

namespace evritra.mivenor.service.common.log
{
    public class LogHelper
    {
        public static LogHelper LogInstance { get; } = new LogHelper();

        public void Debug(string message) { Write("DEBUG", message); }

        public void Info(string message) { Write("INFO", message); }

        public void Warn(string message) { Write("WARN", message); }

        public void Warn(string message, Exception ex) { Write("WARN", message + ": " + ex); }

        public void Error(string message) { Write("ERROR", message); }

        public void Error(string message, Exception ex) { Write("ERROR", message + ": " + ex); }

        private static void Write(string level, string message)
        {
            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}", DateTime.Now, level, message));
        }
    }
}
