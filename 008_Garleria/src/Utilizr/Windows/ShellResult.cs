namespace Utilizr.Windows
{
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
