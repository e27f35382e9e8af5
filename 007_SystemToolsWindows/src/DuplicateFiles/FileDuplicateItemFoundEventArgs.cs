using System;

namespace SystemToolsWindows.DuplicateFiles
{
    /// <summary>
    /// A file has been found to have the same content as another.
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
