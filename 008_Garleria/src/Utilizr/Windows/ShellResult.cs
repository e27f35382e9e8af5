namespace Utilizr.Windows
{
    /// <summary>
    /// What a process run by Shell.Exec left behind: its exit code and what it wrote to stdout and
    /// stderr (empty when it ran elevated, as its output cannot be captured then).
    /// </summary>
    public class ShellResult
    {
        public int ExitCode { get; }

        public string Output { get; }

        public string ErrorOutput { get; }

        public ShellResult(int exitCode, string output, string errorOutput)
        {
            ExitCode = exitCode;
            Output = output;
            ErrorOutput = errorOutput;
        }
    }
}
