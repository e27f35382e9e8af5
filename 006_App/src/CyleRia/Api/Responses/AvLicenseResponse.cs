using System.Collections.Generic;
using AviraLib;
using Newtonsoft.Json;

namespace CyleRia.Api.Responses
{
    public class AvLicenseResponse
    {
        /// <summary>
        /// The account's engine licence keys, as a JSON list.
        /// </summary>
        [JsonProperty("license")]
        public string License { get; set; }

        public List<AvLicenceKey> Desererialise()
        {
            return JsonConvert.DeserializeObject<List<AvLicenceKey>>(License);
        }
    }
}
