using System.IO;
using Newtonsoft.Json;
using Utilizr;
using Utilizr.Info;

namespace Branding.Desktop
{
    /// <summary>
    /// The brand of this build. The defaults are the embedded brandConfig.json; a
    /// brandOverride.config beside the program, as SSApp writes it, replaces them.
    /// </summary>
    public class Config : Loadable<Config>
    {
        private const string FILE_NAME = "brandOverride.config";

        [JsonIgnore]
        public override string EmbeddedResourceName => "Branding.Desktop.brandConfig.json";

        /// <summary>
        /// Bundled configuration that the app only reads.
        /// </summary>
        [JsonIgnore]
        public override bool ReadOnly => true;

        /// <summary>
        /// Short brand name, used in file, task and service names.
        /// </summary>
        public string BrandName { get; set; }

        /// <summary>
        /// Brand name as shown to the user.
        /// </summary>
        public string BrandDisplayName { get; set; }

        /// <summary>
        /// Host name of the brand's website, without scheme or path.
        /// </summary>
        public string BrandUrl { get; set; }

        /// <summary>
        /// Base address of the account and licence API.
        /// </summary>
        public string ApiServiceUrl { get; set; }

        /// <summary>
        /// Address of the blog feed behind the news.
        /// </summary>
        public string BlogUrl { get; set; }

        /// <summary>
        /// Name of the registry value the installer leaves to finish setup on first start.
        /// </summary>
        public string BrandCompleteSetupTaskName { get; set; }

        /// <summary>
        /// The product's GUID, as registered with the Security Center.
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// True when the brand itself is the ad blocker, so ad blocking is not an add-on.
        /// </summary>
        public bool IsTotalAdblockBrand { get; set; }

        public string ChromeExtensionId { get; set; }

        public string ChromeExtensionName { get; set; }

        public string FirefoxExtensionId { get; set; }

        public string FirefoxExtensionName { get; set; }

        public string EdgeExtensionId { get; set; }

        public string EdgeExtensionName { get; set; }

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
            return Path.Combine(AppInfo.AppDirectory, FILE_NAME);
        }
    }
}
