using System;

namespace Utilizr.Windows
{
    /// <summary>
    /// Flags for file moves; only the delay-until-reboot bit is defined here.
    /// </summary>
    [Flags]
    public enum MoveFileFlags : uint
    {
        MOVEFILE_DELAY_UNTIL_REBOOT = 0x4,
    }
}
