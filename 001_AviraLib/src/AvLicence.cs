using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utilizr;
using Utilizr.Info;

namespace AviraLib
{
    public enum KeyType
    {
        AntiPhishing,
        Antivirus,
    }

    public class AvLicenceKey
    {
        public KeyType Type { get; set; }

        public long Expires { get; set; }

        public long ProductId { get; set; }

        public byte[] Key { get; set; }
    }

    /// <summary>
    /// Stored as AvLicence.json in the data directory, with the text passed through unchanged.
    /// </summary>
    public class AvLicence : Loadable<AvLicence>
    {
        public List<AvLicenceKey> AvLicences { get; set; } = new List<AvLicenceKey>();

        public long LastUpdate { get; set; }

        /// <summary>
        /// Returns the first key of the given type. Returns null when none matches or the list was
        /// loaded as null.
        /// </summary>
        public AvLicenceKey GetLicence(KeyType type)
        {
            return AvLicences?.FirstOrDefault(i => i.Type == type);
        }

        protected override string CustomDeserializeStep(string source)
        {
            return source;
        }

        protected override string CustomSerializeStep(string source)
        {
            return source;
        }

        protected override string getLoadPath()
        {
            return Path.Combine(AppInfo.DataDirectory, "AvLicence.json");
        }
    }
}
