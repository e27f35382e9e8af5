using Newtonsoft.Json;
using Utilizr;
using CyleRia.User;

namespace CyleRia.Api.Requests
{
    public class GetVPNAccountRequest : ApiRequest<VpnAccountResponse>
    {
        /// <summary>
        /// Kept out of the request body; it only changes the endpoint.
        /// </summary>
        [JsonIgnore]
        public bool ForceFresh { get; set; }

        /// <summary>
        /// ForceFresh adds fresh=1 to the query.
        /// </summary>
        public override string Endpoint => ForceFresh ? "vpn/account?fresh=1" : "vpn/account";

        protected internal override void OnResult(VpnAccountResponse result)
        {
            // Only a null reply is ignored. Null fields are still copied, so a reply without a
            // username clears the stored one.
            if (result == null)
                return;

            var details = Loadable<Details>.Instance;
            details.VPNUsername = result.Username;
            details.VPNIkevUsername = result.IkevUsername;
            details.VpnUserLatLong = result.LatLong;
            // Any applied account reply clears an earlier auth failure flag.
            details.VpnAuthFailure = false;
            Loadable<Details>.SaveInstance();

            // Passwords go to ApiCredentials, where they are encrypted, and not to Details, which
            // is saved as plain JSON.
            Loadable<ApiCredentials>.Instance.SetVpnPasswords(result.Password, result.IkevPassword);
            Loadable<ApiCredentials>.SaveInstance();
        }
    }

    public class VpnAccountResponse
    {
        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("ikev_username")]
        public string IkevUsername { get; set; }

        [JsonProperty("ikev_password")]
        public string IkevPassword { get; set; }

        [JsonProperty("latlong")]
        public string LatLong { get; set; }
    }
}
