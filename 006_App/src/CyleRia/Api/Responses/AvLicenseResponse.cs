using System.Collections.Generic;
using AviraLib;
using Newtonsoft.Json;

namespace CyleRia.Api.Responses
{
    public class AvLicenseResponse
    {
        [JsonProperty("license")]
        public string License { get; set; }

        /// <summary>
        /// The licence arrives as a JSON string inside the reply and is parsed a second time here.
        /// </summary>
        public List<AvLicenceKey> Desererialise()
        {
            return JsonConvert.DeserializeObject<List<AvLicenceKey>>(License);
        }
    }
}
