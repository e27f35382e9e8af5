using System;
using System.Runtime.Serialization;

namespace SystemToolsWindows.DiskCleaner
{
    /// <summary>
    /// Only DataMember properties are serialized, so the item, its outcome and the totals travel
    /// together.
    /// </summary>
    [DataContract]
    public class DiskItemDeletedEventArgs : EventArgs
    {
        [DataMember]
        public DiskItem Item { get; set; }

        [DataMember]
        public bool Deleted { get; set; }

        [DataMember]
        public long TotalDeleted { get; set; }

        [DataMember]
        public long TotalDeletedBytes { get; set; }
    }
}
