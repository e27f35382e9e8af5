using System.Diagnostics;
using System.Runtime.Serialization;

namespace SystemToolsWindows.DiskCleaner
{
    /// <summary>
    /// One file a cleaner scanned or found: its path, size in bytes, the number of files it stands
    /// for, and the cleaner that deletes it.
    /// </summary>
    [DataContract]
    [DebuggerDisplay("Path = {Path}, Size = {Size}")]
    public class DiskItem
    {
        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public long Size { get; set; }

        [DataMember]
        public long Count { get; set; }

        [DataMember]
        public DiskCleanerType CleanerType { get; set; }
    }
}
