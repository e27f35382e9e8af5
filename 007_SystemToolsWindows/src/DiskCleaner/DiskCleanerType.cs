namespace SystemToolsWindows.DiskCleaner
{
    /// <summary>
    /// Serialized by name inside DiskItem, so renaming a member breaks data already stored.
    /// </summary>
    public enum DiskCleanerType
    {
        WINDOWS_ERROR_REPORTING_FILES,
    }
}
