/*
 * Supplies VPN credentials and the OpenVPN config file path to the VPN controller and OpenVPN
 * provider built in SSApp. If data is missing, it is fetched through the shared API client first.
 */
using System.IO;
using Newtonsoft.Json;
using Utilizr;
using Utilizr.Info;
using Utilizr.Rest;
using Utilizr.VPN;
using CyleRia;
using CyleRia.Api;
using CyleRia.Api.Requests;
using CyleRia.User;
using SharedDesktop;

namespace Engine.Win
{
	public static class VpnConfigHandlers
	{
		public static UserPass UserPassHandler(ConnectionType connectionType)
		{
			// Verify that we have the vpn credentials stored, or fetch them:
			if (StringEx.IsNullOrEmpty(Loadable<ApiCredentials>.Instance.EncryptedVpnPassword) || StringEx.IsNullOrEmpty(Loadable<Details>.Instance.VPNUsername) || StringEx.IsNullOrEmpty(Loadable<Details>.Instance.VpnUserLatLong))
			{
				// Only the standard username, encrypted password and lat/long are checked here;
				// ForceFresh follows the stored auth-failure flag.
				SSApp.AppState.APIClient.ExecuteRequest(new GetVPNAccountRequest { ForceFresh = Loadable<Details>.Instance.VpnAuthFailure });
			}

			if (connectionType == ConnectionType.RAS_IKEV2)
			{
				// IKEv2 connections get the separate IKEv2 username and password; every other
				// connection type uses the standard pair.
				return new UserPass(Loadable<Details>.Instance.VPNIkevUsername, Loadable<ApiCredentials>.Instance.VpnIkevPassword());
			}
			return new UserPass(Loadable<Details>.Instance.VPNUsername, Loadable<ApiCredentials>.Instance.VpnPassword());
		}

		public static string OvpnConfigFileHandler()
		{
            var path = Path.Combine(AppInfo.DataDirectory, SSDefaults.OPENVPN_CONFIG_FILENAME);
            if (StringEx.IsNullOrEmpty(Loadable<VpnSecrets>.Instance.OpenVpnConfig))
            {
                SSApp.AppState.APIClient.ExecuteRequest(new GetConfigRequest());
            }
            // Rewritten on every call, so the file matches the config held in memory at that
            // moment.
            File.WriteAllText(path, Loadable<VpnSecrets>.Instance.OpenVpnConfig);
            return path;
		}
	}
}
