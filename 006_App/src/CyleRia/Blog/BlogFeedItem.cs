using Newtonsoft.Json;

namespace CyleRia.Blog
{
    public class BlogFeedItem
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        /// <summary>
        /// Creation time as an integer timestamp from the "created" field.
        /// </summary>
        [JsonProperty("created")]
        public int CreatedTimestamp { get; set; }
    }
}
