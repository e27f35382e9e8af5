using Newtonsoft.Json;

namespace CyleRia.Api
{
    /// <summary>
    /// The envelope every answer of the product API comes in.
    /// </summary>
    public class ApiResponse<T>
    {
        [JsonProperty("result")]
        public T Result { get; set; }
    }
}
