using Newtonsoft.Json;
using Utilizr;

namespace CyleRia.Api.Requests
{
    public class GetConfigRequest : ApiRequest<VpnConfigResponse>
    {
        public override string Endpoint => "vpn/config";

        protected internal override void OnResult(VpnConfigResponse result)
        {
            // An empty config is ignored, so the last saved OpenVPN config stays in place.
            if (string.IsNullOrEmpty(result?.OpenVpnConfig))
                return;

            // VpnSecrets encrypts its whole file on save, so the config is not written in plain
            // text.
            Loadable<VpnSecrets>.Instance.OpenVpnConfig = result.OpenVpnConfig;
            Loadable<VpnSecrets>.SaveInstance();
        }
    }

    public class VpnConfigResponse
    {
        [JsonProperty("openvpn_config")]
        public string OpenVpnConfig { get; set; }
    }
}
