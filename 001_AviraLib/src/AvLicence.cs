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

        /// <summary>
        /// Unix time the key expires.
        /// </summary>
        public long Expires { get; set; }

        public long ProductId { get; set; }

        /// <summary>
        /// The content of the engine's licence.key file.
        /// </summary>
        public byte[] Key { get; set; }
    }

    /// <summary>
    /// The engine licence keys last fetched from the licence API, one per key type.
    /// </summary>
    public class AvLicence : Loadable<AvLicence>
    {
        public List<AvLicenceKey> AvLicences { get; set; } = new List<AvLicenceKey>();

        /// <summary>
        /// Unix time of the last fetch.
        /// </summary>
        public long LastUpdate { get; set; }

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
