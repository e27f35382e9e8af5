using System;
using System.Runtime.Serialization;

namespace SystemToolsWindows.DiskCleaner
{
    /// <summary>
    /// A junk file found, with the scan's running totals of found files and bytes.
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
