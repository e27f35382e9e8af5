namespace CyleRia.Api.Requests
{
    /// <summary>
    /// One release of the app: its version and where its update package is downloaded from.
    /// </summary>
    public class VersionItem
    {
        public string version { get; set; }

        public string url { get; set; }
    }
}
