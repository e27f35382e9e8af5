using System;

namespace SystemToolsWindows.DuplicateFiles
{
    /// <summary>
    /// A file that a duplicate scan looked at.
    /// </summary>
    public interface IFileDuplicateItem
    {
        string FilePath { get; }

        string FileName { get; }

        /// <summary>
        /// With its leading dot, e.g. ".jpg"; empty when the file has none.
        /// </summary>
        string FileExtension { get; }

        long Size { get; }

        DateTime ModifiedTimestampUtc { get; }

        /// <summary>
        /// Chosen for deletion.
        /// </summary>
        bool IsDeletePending { get; set; }

        /// <summary>
        /// True when every copy in the file's group is chosen for deletion, so none would be left.
        /// </summary>
        bool WarnAllCopiesPendingDelete { get; }
    }
}
