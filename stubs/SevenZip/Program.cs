// Stand-in for the 7z.exe that ships beside the program, not 7-Zip itself: it hands its arguments on
// to the system's 7z (Debian's p7zip-full), which does the listing and the extraction, and passes its
// output and exit code back.
using System.Diagnostics;
using System.Linq;

namespace SevenZip
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("7z", string.Join(" ", args.Select(a => "\"" + a + "\""))) { UseShellExecute = false };
            using (Process process = Process.Start(start))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
