using System;

namespace SystemToolsWindows.DuplicateFiles
{
    /// <summary>
    /// Raised once for each item of a confirmed duplicate group, originals included.
    /// </summary>
    public class FileDuplicateItemFoundEventArgs : EventArgs
    {
        public IFileDuplicateItem Item { get; }

        public FileDuplicateItemFoundEventArgs(IFileDuplicateItem item)
        {
            Item = item;
        }
    }
}
