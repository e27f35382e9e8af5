using System.Diagnostics;

namespace SystemToolsWindows.ProcessManagement
{
    public static class ProcessRunner
    {
        public static int StartAndWait(string file, string arguments)
        {
            // Surrounding spaces and quotes are stripped, e.g. ' "C:\a b\x.exe" ' becomes C:\a
            // b\x.exe. Null arguments become empty.
            var startInfo = new ProcessStartInfo(file.Trim().Trim('"'), arguments ?? string.Empty)
            {
                UseShellExecute = false,
            };

            // Blocks the calling thread until the process exits.
            using (Process process = Process.Start(startInfo))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
