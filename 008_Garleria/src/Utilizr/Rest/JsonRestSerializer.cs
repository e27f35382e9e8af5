using Newtonsoft.Json;

namespace Utilizr.Rest
{
    /// <summary>
    /// JSON bodies through Newtonsoft.Json.
    /// </summary>
    public class JsonRestSerializer : IRestSerializer
    {
        public string ContentType => "application/json";

        public string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public T Deserialize<T>(string source)
        {
            return JsonConvert.DeserializeObject<T>(source);
        }
    }
}
