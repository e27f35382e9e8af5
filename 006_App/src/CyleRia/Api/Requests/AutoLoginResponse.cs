using Newtonsoft.Json;

namespace CyleRia.Api.Requests
{
    public class AutoLoginResponse
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        /// <summary>
        /// Integer timestamp, stored unchanged as SSOExpiryTimestamp.
        /// </summary>
        [JsonProperty("expires")]
        public int Expires { get; set; }

        [JsonProperty("query_param")]
        public string QueryParam { get; set; }
    }
}
