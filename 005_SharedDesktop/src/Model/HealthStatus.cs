namespace SharedDesktop.Model
{
    public enum HealthStatus
    {
        /// <summary>
        /// Listed first, so it is the zero value.
        /// </summary>
        NoResults,
        Good,
        Warning,
        Critical,
    }
}
