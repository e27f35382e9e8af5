using System;
using Branding.Desktop;
using CyleRia.Api;
using SharedDesktop.Notifications;
using SharedDesktop.UI;
using SharedDesktop.Website;
using Utilizr;
using Utilizr.Analytics;
using Utilizr.VPN;

namespace SharedDesktop
{
    public class AppState
    {
        public event EventHandler LoggedIn;
        public event EventHandler<LoggedOutEventArgs> LoggedOut;
        public event EventHandler AccountTypeChanged;
        public event EventHandler AccountDataUpdated;

        public static Config Config => Loadable<Config>.Instance;

        public static UsageTracker Analytics { get; } = new UsageTracker();

        public static void SetLanguage()
        {
            GetText.L.SetLanguage(System.Globalization.CultureInfo.CurrentUICulture.Name);
        }

        public Version ApplicationVersion { get; }

        public APIClient APIClient { get; }

        public IVPNController VPNController { get; }

        public NotificationManager NotificationManager { get; }

        public Links WebsiteLinks { get; }

        public bool IsLoggedIn => Loadable<ApiCredentials>.Instance.IsLoggedIn;

        public AppState(Version applicationVersion, IVPNController vpnController)
        {
            ApplicationVersion = applicationVersion;
            VPNController = vpnController;
            // Every request from this client carries the stored token.
            APIClient = new APIClient(Config.ApiServiceUrl, applicationVersion, true);
            APIClient.AuthenticationError += (sender, args) =>
            {
                // Guarded so that errors arriving after the credentials are cleared do not start
                // another logout.
                if (IsLoggedIn)
                    Logout(LogoutReason.APIError, args.Message);
            };
            // Receives this instance while still in the constructor, after the other properties
            // are set.
            NotificationManager = new NotificationManager(this);
            WebsiteLinks = new Links(this);
        }

        public void Logout(LogoutReason reason, string message = null)
        {
            // Credentials are cleared and saved before LoggedOut is raised, so handlers already
            // see the logged-out state.
            Loadable<ApiCredentials>.Instance.Clear();
            Loadable<ApiCredentials>.SaveInstance();
            UIState.ResetForLogout();
            LoggedOut?.Invoke(this, new LoggedOutEventArgs(reason, message));
        }
    }
}
