using System;
using System.Runtime.Serialization;

namespace SystemToolsWindows.DiskCleaner
{
    /// <summary>
    /// A queued item after its deletion: whether it is gone, and the clean's running totals of
    /// deleted files and bytes.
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
