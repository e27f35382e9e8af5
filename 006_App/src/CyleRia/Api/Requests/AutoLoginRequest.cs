using Utilizr;

namespace CyleRia.Api.Requests
{
    public class AutoLoginRequest : ApiRequest<AutoLoginResponse>
    {
        public override string Endpoint => "autologin";

        protected internal override void OnResult(AutoLoginResponse result)
        {
            // A missing or empty token leaves the stored SSO token as it is, so a bad reply never
            // clears a session.
            if (string.IsNullOrEmpty(result?.Token))
                return;

            Loadable<ApiCredentials>.Instance.SetSSOToken(result.Token, result.Expires, result.QueryParam);
            Loadable<ApiCredentials>.SaveInstance();
        }
    }
}
