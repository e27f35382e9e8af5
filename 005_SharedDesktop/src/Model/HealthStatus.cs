namespace SharedDesktop.Model
{
    /// <summary>
    /// Health of an area after a scan, in rising severity, so the highest of several is the
    /// worst.
    /// </summary>
    public enum HealthStatus
    {
        NoResults,
        Good,
        Warning,
        Critical,
    }
}
