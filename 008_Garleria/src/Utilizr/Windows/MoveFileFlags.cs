using System;

namespace Utilizr.Windows
{
    /// <summary>
    /// The dwFlags of MoveFileEx.
    /// </summary>
    [Flags]
    public enum MoveFileFlags : uint
    {
        /// <summary>The move (or, with no new name, the delete) happens at the next restart.</summary>
        MOVEFILE_DELAY_UNTIL_REBOOT = 0x4,
    }
}
