using System.IO;
using Newtonsoft.Json;
using Utilizr;
using Utilizr.Info;

namespace AviraLib
{
    public class DriverState : Loadable<DriverState>
    {
        /// <summary>
        /// The JSON key keeps this spelling so saved state files still load.
        /// </summary>
        [JsonProperty("OnAcessDriverInstalled")]
        public bool OnAccessDriverInstalled { get; set; }

        [JsonProperty("ForcedUpdateCompleteV6")]
        public bool ForcedUpdateCompleteV6 { get; set; }

        /// <summary>
        /// No transformation; the stored JSON is read and written as is.
        /// </summary>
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
            return Path.Combine(AppInfo.DataDirectory, "DriverState.json");
        }
    }
}
