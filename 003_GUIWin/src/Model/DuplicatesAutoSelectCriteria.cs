namespace GUI.Win.Model
{
    /// <summary>
    /// Timestamp rule for auto-selecting files among duplicates.
    /// </summary>
    public enum DuplicatesAutoSelectCriteria
    {
        OldestCreated,
        NewestCreated,
        NewestModified,
        OldestModified
    }
}
