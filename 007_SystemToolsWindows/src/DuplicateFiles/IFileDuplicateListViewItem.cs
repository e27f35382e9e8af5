namespace SystemToolsWindows.DuplicateFiles
{
    /// <summary>
    /// A row of the duplicates list: a group header or one of its files.
    /// </summary>
    public interface IFileDuplicateListViewItem
    {
        /// <summary>
        /// Refreshes every shown value after the language changed.
        /// </summary>
        void InvalidateLocale();
    }
}
