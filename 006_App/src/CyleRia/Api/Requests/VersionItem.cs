namespace CyleRia.Api.Requests
{
    /// <summary>
    /// There are no JsonProperty attributes, so the lowercase property names are the JSON keys.
    /// </summary>
    public class VersionItem
    {
        public string version { get; set; }

        public string url { get; set; }
    }
}
