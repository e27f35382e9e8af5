using System;

namespace SystemToolsWindows.DuplicateFiles
{
    /// <summary>
    /// Raised once per candidate file, whether or not its content could be read.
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
