namespace SystemToolsWindows.DuplicateFiles
{
    public enum DuplicatesSortOrder
    {
        SizeDescending,
        SizeAscending,
        ModifiedDescending,
        ModifiedAscending,
        FileType,
    }
}
