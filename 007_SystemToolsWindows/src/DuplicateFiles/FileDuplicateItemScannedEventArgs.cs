using System;

namespace SystemToolsWindows.DuplicateFiles
{
    /// <summary>
    /// A file has been looked at by a duplicate scan.
    /// </summary>
    public class FileDuplicateItemScannedEventArgs : EventArgs
    {
        public IFileDuplicateItem Item { get; }

        public FileDuplicateItemScannedEventArgs(IFileDuplicateItem item)
        {
            Item = item;
        }
    }
}
