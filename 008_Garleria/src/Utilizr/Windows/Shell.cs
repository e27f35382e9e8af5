using System.Diagnostics;
using System.Threading.Tasks;

namespace Utilizr.Windows
{
    /// <summary>
    /// Runs a program without a window, waits for it to end and returns its exit code and output.
    /// </summary>
    public static class Shell
    {
        /// <summary>
        /// The arguments are joined with spaces as they are, so an argument may hold several words
        /// and does its own quoting.
        /// </summary>
        public static ShellResult Exec(string file, params string[] args)
        {
            return Exec(file, null, false, args);
        }

        /// <summary>
        /// A null working directory keeps the current one. Elevated runs go through the shell with
        /// the "runas" verb (a UAC prompt for a non-admin user), so their output is not captured.
        /// </summary>
        public static ShellResult Exec(string file, string workingDirectory, bool elevate, params string[] args)
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = file.Trim('"'),
                Arguments = string.Join(" ", args ?? new string[0]),
                WorkingDirectory = workingDirectory ?? string.Empty,
                UseShellExecute = elevate,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                RedirectStandardOutput = !elevate,
                RedirectStandardError = !elevate,
            };
            if (elevate)
                startInfo.Verb = "runas";

            using (Process process = Process.Start(startInfo))
            {
                string output = string.Empty;
                string errorOutput = string.Empty;
                if (!elevate)
                {
                    Task<string> errorTask = process.StandardError.ReadToEndAsync();
                    output = process.StandardOutput.ReadToEnd();
                    errorOutput = errorTask.Result;
                }

                process.WaitForExit();
                return new ShellResult(process.ExitCode, output, errorOutput);
            }
        }
    }
}
