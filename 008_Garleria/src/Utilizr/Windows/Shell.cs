using System.Diagnostics;
using System.Threading.Tasks;

namespace Utilizr.Windows
{
    public static class Shell
    {
        public static ShellResult Exec(string file, params string[] args)
        {
            return Exec(file, null, false, args);
        }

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
