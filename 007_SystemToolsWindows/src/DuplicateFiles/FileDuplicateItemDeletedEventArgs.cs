using System;

namespace SystemToolsWindows.DuplicateFiles
{
    public class FileDuplicateItemDeletedEventArgs : EventArgs
    {
        public IFileDuplicateItem Item { get; }

        public long Total { get; }

        public long TotalBytes { get; }

        public long TotalFailed { get; }

        /// <summary>
        /// The totals cover the whole clean so far: files deleted, their bytes, and failed
        /// attempts.
        /// </summary>
        public FileDuplicateItemDeletedEventArgs(IFileDuplicateItem item, long total, long totalBytes, long totalFailed)
        {
            Item = item;
            Total = total;
            TotalBytes = totalBytes;
            TotalFailed = totalFailed;
        }
    }
}
