using System;
using System.IO;
using Utilizr;
using Utilizr.Info;
using CyleRia.Windows;
using CyleRia.ServiceTools;
using Newtonsoft.Json;

namespace Engine.Win
{
    public class AppConfig : Loadable<AppConfig>
    {
        [JsonIgnore]
        public static string FileName { get; } = "engineConfig.json";

        [JsonIgnore]
        public override string EmbeddedResourceName => "Engine.Win.Config.engineConfig.json";

        /// <summary>
        /// Bundled configuration that the app only reads.
        /// </summary>
        [JsonIgnore]
        public override bool ReadOnly => true;

        public bool ForcedUpdate { get; set; }

        /// <summary>
        /// Which versions of the SDK does this process support
        /// </summary>
        public string SDKVersion { get; set; }

        /// <summary>
        /// Compares the major version of the given version with the SDK version,
        /// return true if a newer version is required
        /// </summary>
        /// <param name="currentVersion"></param>
        /// <returns></returns>
        public bool IsNewVersionRequired(string currentVersion)
        {
            if (currentVersion.IsNullOrWhitespace() || SDKVersion.IsNullOrWhitespace()) return true;

            // new Version throws on text it cannot parse, such as "abc" or a lone "2", and nothing
            // here catches it.
            Version secureVersion = new Version(SDKVersion);
            Version clientVersion = new Version(currentVersion);

            // Only the major part is compared: SDK "3.0" with client "3.9" passes, while "3.0"
            // with "2.9" or "4.0" requires a new version, so an older client is treated the same
            // as a newer one.
            if (secureVersion.Major != clientVersion.Major)
                return true;

            return false;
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
            return Path.Combine(AppInfo.AppDirectory, FileName);
        }
    }

}
