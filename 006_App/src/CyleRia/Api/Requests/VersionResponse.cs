using System.Collections.Generic;
using Newtonsoft.Json;

namespace CyleRia.Api.Requests
{
    /// <summary>
    /// The release manifest: the current release of each release stream.
    /// </summary>
    public class VersionResponse
    {
        [JsonProperty("streams")]
        public Dictionary<string, VersionItem> Streams { get; set; } = new Dictionary<string, VersionItem>();

        /// <summary>
        /// Throws when the manifest has no release for the stream.
        /// </summary>
        public VersionItem GetItemByReleaseStream(string releaseStream)
        {
            if (releaseStream != null && Streams != null && Streams.TryGetValue(releaseStream, out var item) && item != null)
                return item;

            throw new KeyNotFoundException($"The release manifest has no release for stream '{releaseStream}'");
        }
    }
}
