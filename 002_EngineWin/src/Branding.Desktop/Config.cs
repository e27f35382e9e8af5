using System.IO;
using Newtonsoft.Json;
using Utilizr;
using Utilizr.Info;

namespace Branding.Desktop
{
    public class Config : Loadable<Config>
    {
        private const string FILE_NAME = "brandOverride.config";

        [JsonIgnore]
        public override string EmbeddedResourceName => "Branding.Desktop.brandConfig.json";

        [JsonIgnore]
        public override bool ReadOnly => true;

        public string BrandName { get; set; }

        public string BrandDisplayName { get; set; }

        public string BrandUrl { get; set; }

        public string ApiServiceUrl { get; set; }

        public string BlogUrl { get; set; }

        public string BrandCompleteSetupTaskName { get; set; }

        public string Guid { get; set; }

        public bool IsTotalAdblockBrand { get; set; }

        public string ChromeExtensionId { get; set; }

        public string ChromeExtensionName { get; set; }

        public string FirefoxExtensionId { get; set; }

        public string FirefoxExtensionName { get; set; }

        public string EdgeExtensionId { get; set; }

        public string EdgeExtensionName { get; set; }

        protected override string CustomDeserializeStep(string source)
        {
            // No transformation is applied: the text is used exactly as read.
            return source;
        }

        protected override string CustomSerializeStep(string source)
        {
            // No transformation is applied: the text is written exactly as given.
            return source;
        }

        protected override string getLoadPath()
        {
            // The override file is looked for in the application directory under FILE_NAME.
            return Path.Combine(AppInfo.AppDirectory, FILE_NAME);
        }
    }
}
