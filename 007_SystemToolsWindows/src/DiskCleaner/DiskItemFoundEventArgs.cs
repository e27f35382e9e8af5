using System;
using System.Runtime.Serialization;

namespace SystemToolsWindows.DiskCleaner
{
    /// <summary>
    /// Only DataMember properties are serialized; the totals travel with each found item.
    /// </summary>
    [DataContract]
    public class DiskItemFoundEventArgs : EventArgs
    {
        [DataMember]
        public DiskItem Item { get; set; }

        [DataMember]
        public long TotalFound { get; set; }

        [DataMember]
        public long TotalFoundBytes { get; set; }
    }
}
