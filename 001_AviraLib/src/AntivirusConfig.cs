using System;
using System.IO;
using Newtonsoft.Json;
using Utilizr;
using Utilizr.Conversion;
using Utilizr.Info;

namespace AviraLib
{
    /// <summary>
    /// Stored as AntivirusConfig.json in the data directory, with the text passed through
    /// unchanged.
    /// </summary>
    public class AntivirusConfig : Loadable<AntivirusConfig>
    {
        private static readonly TimeSpan UpToDateAge = TimeSpan.FromDays(7);

        public PELSAREXScanAction OnAccessDefaultDetectedAction { get; set; } = PELSAREXScanAction.Quarantine;

        public DefinitionUpdateInterval DefinitionUpdateInterval { get; set; } = DefinitionUpdateInterval.TwelveHourly;

        public long DefinitionsUpdatedUtc { get; set; }

        /// <summary>
        /// Not serialised. Definitions count as up to date for 7 days after the recorded update
        /// time.
        /// </summary>
        [JsonIgnore]
        public bool UpToDate => DateTime.UtcNow - DefinitionsUpdatedUtc.ToDateTime(DateTimeKind.Utc) < UpToDateAge;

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
            return Path.Combine(AppInfo.DataDirectory, "AntivirusConfig.json");
        }
    }
}
