namespace SystemToolsWindows.DiskCleaner
{
    /// <summary>
    /// The kinds of junk a cleaner looks for; each DiskItem names the cleaner that found it.
    /// </summary>
    public enum DiskCleanerType
    {
        WINDOWS_ERROR_REPORTING_FILES,
    }
}
