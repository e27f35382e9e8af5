using Newtonsoft.Json;

namespace CyleRia.Api
{
    /// <summary>
    /// Envelope shared by API replies: the payload sits under the JSON key "result".
    /// </summary>
    public class ApiResponse<T>
    {
        [JsonProperty("result")]
        public T Result { get; set; }
    }
}
