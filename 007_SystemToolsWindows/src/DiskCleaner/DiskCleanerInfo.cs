using System.Runtime.Serialization;

namespace SystemToolsWindows.DiskCleaner
{
    /// <summary>
    /// The user a scan or clean is for: the SID of their registry hive and their local application
    /// data folder.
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
