// Stand-in for the Windows command shell (cmd.exe) that the QDownloader adapter keeps open, not the
// shell itself: each line read from standard input is one command, a program (quoted or not) and its
// arguments, run to its end with its output passed on. It ends when standard input closes.
using System;
using System.Diagnostics;

namespace Shell
{
    public static class Program
    {
        public static void Main()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                int end = line.StartsWith("\"") ? line.IndexOf('"', 1) + 1 : line.IndexOf(' ');
                if (end <= 0)
                {
                    end = line.Length;
                }
                ProcessStartInfo start = new ProcessStartInfo(line.Substring(0, end).Trim('"'), line.Substring(end).Trim()) { UseShellExecute = false };
                try
                {
                    using (Process process = Process.Start(start))
                    {
                        process.WaitForExit();
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                }
            }
        }
    }
}
