namespace SystemToolsWindows.DuplicateFiles
{
    /// <summary>
    /// The orders the duplicate groups can be listed in; the first is the default.
    /// </summary>
    public enum DuplicatesSortOrder
    {
        SizeDescending,
        SizeAscending,
        ModifiedDescending,
        ModifiedAscending,
        FileType,
    }
}
