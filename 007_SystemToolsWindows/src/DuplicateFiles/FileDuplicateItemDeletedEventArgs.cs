using System;

namespace SystemToolsWindows.DuplicateFiles
{
    /// <summary>
    /// A file chosen for deletion has been deleted, or could not be. The totals count the whole clean so far.
    /// </summary>
    public class FileDuplicateItemDeletedEventArgs : EventArgs
    {
        public IFileDuplicateItem Item { get; }

        /// <summary>
        /// Files deleted so far.
        /// </summary>
        public long Total { get; }

        /// <summary>
        /// Bytes freed so far.
        /// </summary>
        public long TotalBytes { get; }

        /// <summary>
        /// Files that could not be deleted so far.
        /// </summary>
        public long TotalFailed { get; }

        public FileDuplicateItemDeletedEventArgs(IFileDuplicateItem item, long total, long totalBytes, long totalFailed)
        {
            Item = item;
            Total = total;
            TotalBytes = totalBytes;
            TotalFailed = totalFailed;
        }
    }
}
