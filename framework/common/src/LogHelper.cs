using System;
using System.Diagnostics;
using System.Text;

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
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}", DateTime.Now, level, message);
            Trace.WriteLine(line);
            BusinessLog.Instance.Append(line);
        }
    }

    /// <summary>The log lines of the current piece of work, sent along when it fails.</summary>
    public class BusinessLog
    {
        private readonly StringBuilder lines = new StringBuilder();

        public static BusinessLog Instance { get; } = new BusinessLog();

        public void Append(string line)
        {
            lock (lines) lines.AppendLine(line);
        }

        public void Clear()
        {
            lock (lines) lines.Clear();
        }

        public override string ToString()
        {
            lock (lines) return lines.ToString();
        }
    }
}
