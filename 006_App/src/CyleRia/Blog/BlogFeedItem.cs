using Newtonsoft.Json;

namespace CyleRia.Blog
{
    /// <summary>
    /// One article of the news feed.
    /// </summary>
    public class BlogFeedItem
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        /// <summary>
        /// Publication time, Unix seconds (UTC).
        /// </summary>
        [JsonProperty("created")]
        public int CreatedTimestamp { get; set; }
    }
}
