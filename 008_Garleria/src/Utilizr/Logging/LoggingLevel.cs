namespace Utilizr.Logging
{
    /// <summary>
    /// Ordered from the most detailed to the most important; a logger writes its level and above.
    /// </summary>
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
