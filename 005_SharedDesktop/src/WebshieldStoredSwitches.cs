using System.IO;
using Utilizr;
using Utilizr.Info;
using Newtonsoft.Json;
using Utilizr.Logging;

namespace SharedDesktop
{
    public class WebshieldStoredSwitches : Loadable<WebshieldStoredSwitches>
    {
        /// <summary>
        /// Until server always provides this (currently it'll always have value even if feature is off related to acc)
        /// as a workaround cache the setting if it has ever been set
        /// </summary>
        public string WebShieldWhitelisted { get; set; }
        [JsonIgnore]
        public bool DoWebShieldWhitelist => !string.IsNullOrEmpty(WebShieldWhitelisted);

        /// <summary>
        /// Setting null makes DoWebShieldWhitelist false for the in-memory instance as soon as this
        /// runs; the file is written through SaveAsync.
        /// </summary>
        public static void ClearWebshieldDomainAsync()
        {
            Loadable<WebshieldStoredSwitches>.Instance.WebShieldWhitelisted = null;
            Loadable<WebshieldStoredSwitches>.Instance.SaveAsync(nameof(ClearWebshieldDomainAsync));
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
            return Path.Combine(AppInfo.DataDirectory, "webshield.json");
        }
    }
}
