using System;

namespace SystemToolsWindows.DuplicateFiles
{
    public interface IFileDuplicateItem
    {
        string FilePath { get; }

        string FileName { get; }

        string FileExtension { get; }

        long Size { get; }

        DateTime ModifiedTimestampUtc { get; }

        bool IsDeletePending { get; set; }

        /// <summary>
        /// True when every copy in the owning group is pending delete, so none would remain.
        /// </summary>
        bool WarnAllCopiesPendingDelete { get; }
    }
}
