using System.Runtime.Serialization;

namespace SystemToolsWindows.DiskCleaner
{
    /// <summary>
    /// Marked for DataContract serialization. It carries the target user's SID and local app data
    /// path.
    /// </summary>
    [DataContract]
    public class DiskCleanerInfo
    {
        [DataMember]
        public string UserSID { get; set; }

        [DataMember]
        public string UserLocalAppDataPath { get; set; }
    }
}
