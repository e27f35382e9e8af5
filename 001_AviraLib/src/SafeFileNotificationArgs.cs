using System;

namespace AviraLib
{
    /// <summary>
    /// Timestamps are held as int, so they are limited to 32-bit values.
    /// </summary>
    public class SafeFileNotificationArgs : EventArgs
    {
        public string FileName { get; set; }
        public int CreationTimestamp { get; set; }
        public int ModifiedTimestamp { get; set; }
    }
}
