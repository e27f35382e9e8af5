using System.Diagnostics;

namespace SystemToolsWindows.ProcessManagement
{
    /// <summary>
    /// Starts programs with their own window, as they choose to show it, and waits for them.
    /// </summary>
    public static class ProcessRunner
    {
        /// <summary>
        /// Runs the program with its arguments until it ends and gives its exit code; throws when
        /// it cannot be started.
        /// </summary>
        public static int StartAndWait(string file, string arguments)
        {
            var startInfo = new ProcessStartInfo(file.Trim().Trim('"'), arguments ?? string.Empty)
            {
                UseShellExecute = false,
            };

            using (Process process = Process.Start(startInfo))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
