namespace Utilizr.Logging
{
    public enum LoggingLevel
    {
        Verbose,
        DEBUG,
        Info,
        Warning,
        Error,
        High,
    }
}
