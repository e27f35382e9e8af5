using System;
using System.Runtime.Serialization;

namespace SystemToolsWindows.DiskCleaner
{
    /// <summary>
    /// A file looked at, with the scan's running totals of scanned files and bytes.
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
