using CyleRia.Api.Responses;

namespace CyleRia.Api.Requests
{
    /// <summary>
    /// Fetches the licence from "av/license". It has no OnResult step, so nothing is saved here.
    /// </summary>
    public class GetAvLicenseRequest : ApiRequest<AvLicenseResponse>
    {
        public override string Endpoint => "av/license";
    }
}
