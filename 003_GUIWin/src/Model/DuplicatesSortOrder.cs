namespace GUI.Win.Model
{
    /// <summary>
    /// Sort choices for duplicate lists; SizeDescending is the default value.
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
