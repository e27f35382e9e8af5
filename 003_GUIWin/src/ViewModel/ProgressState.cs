namespace GUI.Win.ViewModel
{
    /// <summary>
    /// Stages in order: a scan, then a clean, each running state followed by its finished state.
    /// </summary>
    public enum ProgressState
    {
        NotStarted,
        Scanning,
        Scanned,
        Cleaning,
        Cleaned
    }
}
