using System.Collections.Generic;

namespace SystemToolsWindows.DuplicateFiles
{
    /// <summary>
    /// Files with equal content; OriginalItem is one of AllItems.
    /// </summary>
    public interface IFileDuplicateGroup
    {
        IFileDuplicateItem OriginalItem { get; }

        IEnumerable<IFileDuplicateItem> AllItems { get; }
    }
}
