using Utilizr;

namespace CyleRia.Api.Requests
{
    /// <summary>
    /// Asks the signed-in account for a fresh single sign-on token for website links, and stores
    /// it in ApiCredentials.
    /// </summary>
    public class AutoLoginRequest : ApiRequest<AutoLoginResponse>
    {
        public override string Endpoint => "autologin";

        protected internal override void OnResult(AutoLoginResponse result)
        {
            if (string.IsNullOrEmpty(result?.Token))
                return;

            Loadable<ApiCredentials>.Instance.SetSSOToken(result.Token, result.Expires, result.QueryParam);
            Loadable<ApiCredentials>.SaveInstance();
        }
    }
}
