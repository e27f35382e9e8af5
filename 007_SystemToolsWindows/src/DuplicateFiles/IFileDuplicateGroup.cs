using System.Collections.Generic;

namespace SystemToolsWindows.DuplicateFiles
{
    /// <summary>
    /// Files of equal content.
    /// </summary>
    public interface IFileDuplicateGroup
    {
        /// <summary>
        /// The copy made first.
        /// </summary>
        IFileDuplicateItem OriginalItem { get; }

        IEnumerable<IFileDuplicateItem> AllItems { get; }
    }
}
