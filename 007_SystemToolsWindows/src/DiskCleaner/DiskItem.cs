using System.Diagnostics;
using System.Runtime.Serialization;

namespace SystemToolsWindows.DiskCleaner
{
    /// <summary>
    /// Only members marked DataMember are serialized; a property added without the attribute is
    /// left out.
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
