using System.Collections.Generic;
using Newtonsoft.Json;

namespace CyleRia.Api.Requests
{
    public class VersionResponse
    {
        [JsonProperty("streams")]
        public Dictionary<string, VersionItem> Streams { get; set; } = new Dictionary<string, VersionItem>();

        /// <summary>
        /// Never returns null. It throws KeyNotFoundException for a null stream name, a null map,
        /// an unknown stream or a null entry.
        /// </summary>
        public VersionItem GetItemByReleaseStream(string releaseStream)
        {
            if (releaseStream != null && Streams != null && Streams.TryGetValue(releaseStream, out var item) && item != null)
                return item;

            throw new KeyNotFoundException($"The release manifest has no release for stream '{releaseStream}'");
        }
    }
}
