using System;
using System.Collections.Generic;
using System.Linq;
using CyleRia.Api.Requests;
using CyleRia.Blog;
using SharedDesktop;
using SharedDesktop.Notifications.EventArgs;
using Utilizr.Rest;
using Xunit;

namespace Security.Tests.Shared
{
    public class NotificationTests
    {
        public NotificationTests() => TestEnvironment.Use();

        [Fact]
        public void ANotificationIsRaisedUnlessItsSwitchIsOff()
        {
            using (new Local(servers: false))
            {
                var notifications = new AppState(new Version(5, 15, 69), null).NotificationManager;
                var shown = new List<AbstractToastNotificationEventArgs>();
                notifications.ShowTrayNotification += (s, e) => shown.Add(e);
                var news = new SecurityNewsNotificationEventArgs(new BlogFeedItem { Title = "news" });

                Assert.True(notifications.ShowNotification(news));
                // The marketing switch blocks news and early renewal toasts but not renewal or ad
                // hoc ones.
                Settings.Instance.ShowMarketingMessages = false;
                Assert.False(notifications.ShowNotification(news));
                Assert.False(notifications.ShowNotification(new EarlyRenewalNotificationEventArgs(null, null, null, null, null)));
                Assert.True(notifications.ShowNotification(new RenewalNotificationEventArgs(null, null, null, null, false, null, RenewalBannerColour.Default)));
                Assert.True(notifications.ShowAdHocNotification(GetText.L._i("hello"), "hello"));

                // The unsecured Wi-Fi toast needs its own switch and the VPN one.
                notifications.ShowVpnUnsecuredWifiConnectionAutoConnected();
                // With either the Wi-Fi switch or the VPN switch off, the call raises nothing.
                // Only the first call appears below.
                Settings.Instance.VpnUnsecureWifiConnectionNotifcation = false;
                notifications.ShowVpnUnsecuredWifiConnectionAutoConnected();
                Settings.Instance.VpnUnsecureWifiConnectionNotifcation = true;
                Settings.Instance.ShowVpnMessages = false;
                notifications.ShowVpnUnsecuredWifiConnectionAutoConnected();

                // The keys are listed in the order the notifications were raised.
                Assert.Equal(new[] { "security-news-tray-notification", "renewal-tray-notification", "simple-notification-hello", "unsecured-wifi-vpn-notification" },
                    shown.Select(n => n.KeyName));
            }
        }

        [Fact]
        public void AnApiRefusalSignsOutWithAnErrorToast()
        {
            using (var local = new Local())
            {
                Local.SignIn();
                var appState = new AppState(new Version(5, 15, 69), null);
                var shown = new List<AbstractToastNotificationEventArgs>();
                appState.NotificationManager.ShowTrayNotification += (s, e) => shown.Add(e);

                // The stub API refuses the auto-login for this token with 401.
                var refused = Assert.Throws<RestException>(() => appState.APIClient.ExecuteRequest(new AutoLoginRequest()));

                Assert.Equal(401, (int)refused.StatusCode);
                // The refusal alone signs the app out and raises exactly one error toast, which
                // quotes the response text.
                Assert.False(appState.IsLoggedIn);
                var toast = (SimpleToastNotificationEventArgs)shown.Single();
                Assert.Equal("simple-notification-api-error", toast.KeyName);
                Assert.Equal(NotificationType.Error, toast.NotificationType);
                Assert.Contains(refused.Response, toast.Text.English);
            }
        }
    }
}
