namespace SystemToolsWindows.DuplicateFiles
{
    public interface IFileDuplicateListViewItem
    {
        /// <summary>
        /// Raises a change for every property so that bound text is shown again in the current
        /// locale.
        /// </summary>
        void InvalidateLocale();
    }
}
