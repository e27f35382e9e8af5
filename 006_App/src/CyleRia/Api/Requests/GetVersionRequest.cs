namespace CyleRia.Api.Requests
{
    /// <summary>
    /// Asks for the release manifest; needs no sign-in.
    /// </summary>
    public class GetVersionRequest : ApiRequest<VersionResponse>
    {
        public override string Endpoint => "version";
    }
}
