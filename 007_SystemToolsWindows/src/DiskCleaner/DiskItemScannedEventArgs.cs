using System;
using System.Runtime.Serialization;

namespace SystemToolsWindows.DiskCleaner
{
    /// <summary>
    /// Only DataMember properties are serialized; the totals travel with each scanned item.
    /// </summary>
    [DataContract]
    public class DiskItemScannedEventArgs : EventArgs
    {
        [DataMember]
        public DiskItem Item { get; set; }

        [DataMember]
        public long TotalScanned { get; set; }

        [DataMember]
        public long TotalScannedBytes { get; set; }
    }
}
