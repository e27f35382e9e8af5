using System;

namespace AviraLib
{
    /// <summary>
    /// Data holder for a definitions version, its UTC update time and whether the attempt failed.
    /// </summary>
    public class DefintionsInfo
    {
        public Version Version { get; set; }
        public DateTime LastUpdatedUtc { get; set; }
        public bool Failed { get; set; }
    }
}
