namespace CyleRia.Api.Requests
{
    /// <summary>
    /// Reads the release manifest. Pick a build with VersionResponse.GetItemByReleaseStream.
    /// </summary>
    public class GetVersionRequest : ApiRequest<VersionResponse>
    {
        public override string Endpoint => "version";
    }
}
