using System;
using System.IO;
using System.Linq;
using CyleRia.User;
using Newtonsoft.Json;
using SharedDesktop;
using SharedDesktop.Model;
using SharedDesktop.UI;
using Utilizr.Conversion;
using Utilizr.Info;
using Xunit;

namespace Security.Tests.Shared
{
    public class StateTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so the shared environment is set up again
        /// before each one touches the singletons.
        /// </summary>
        public StateTests() => TestEnvironment.Use();

        [Fact]
        public void SettingsAndUIStateAreKeptAcrossAReload()
        {
            using (new Local(servers: false))
            {
                Settings.Instance.ReleaseStream = "beta";
                Settings.SaveInstance();
                UIState.Instance.SetCachedAvQuickScanItems(new[] { new AVCachedResultItem { FilePath = "/tmp/eicar.com", ThreatName = "EICAR" } });
                UIState.SaveInstance();
                WebshieldStoredSwitches.Instance.WebShieldWhitelisted = "example.org";
                WebshieldStoredSwitches.SaveInstance();

                // Each reload reads back only what SaveInstance wrote, so dropping any of the
                // three saves above makes its assert fail.
                Settings.ReloadInstance();
                UIState.ReloadInstance();
                WebshieldStoredSwitches.ReloadInstance();

                Assert.Equal("beta", Settings.Instance.ReleaseStream);
                Assert.Equal("EICAR", UIState.Instance.GetCachedAvQuickScanItems().Single().ThreatName);
                // Storing a whitelisted site is enough to turn DoWebShieldWhitelist on.
                Assert.True(WebshieldStoredSwitches.Instance.DoWebShieldWhitelist);
            }
        }

        [Fact]
        public void TheTrialBannerShowsOnlyToAFreeAccountThreeHoursAfterLogin()
        {
            using (new Local(servers: false))
            {
                // Four hours ago is past the three-hour mark; the two hours used below is not.
                UIState.Instance.LoginTimestamp = DateTime.UtcNow.AddHours(-4).ToUnixTimestamp();
                Assert.True(UIState.Instance.ShowBannerTrialOffer);

                UIState.Instance.TrialRevertedOnce = true;
                Assert.False(UIState.Instance.ShowBannerTrialOffer);

                UIState.Instance.TrialRevertedOnce = false;
                UIState.Instance.LoginTimestamp = DateTime.UtcNow.AddHours(-2).ToUnixTimestamp();
                Assert.False(UIState.Instance.ShowBannerTrialOffer);

                UIState.Instance.LoginTimestamp = DateTime.UtcNow.AddHours(-4).ToUnixTimestamp();
                // A plan code with an expiry 30 days ahead makes the account a paid one once
                // reloaded, and that alone hides the banner.
                File.WriteAllText(Path.Combine(AppInfo.DataDirectory, "account.json"),
                    JsonConvert.SerializeObject(new { PlanCode = "plan", PlanExpires = DateTime.UtcNow.AddDays(30) }));
                Account.ReloadInstance();
                Assert.False(UIState.Instance.ShowBannerTrialOffer);
            }
        }

        [Fact]
        public void LogoutForgetsTheSignInAndTheAccountPromptsOnly()
        {
            using (new Local(servers: false))
            {
                Local.SignIn();
                var appState = new AppState(new Version(5, 15, 69), null);
                LoggedOutEventArgs loggedOut = null;
                appState.LoggedOut += (s, e) => loggedOut = e;
                // Logout must clear only the evaluation prompt and keep WelcomeShown.
                UIState.Instance.EvaluationExpiredShown = true;
                UIState.Instance.WelcomeShown = true;
                Assert.True(appState.IsLoggedIn);

                appState.Logout(LogoutReason.User);

                Assert.False(appState.IsLoggedIn);
                Assert.Equal(LogoutReason.User, loggedOut.Reason);
                Assert.False(UIState.Instance.EvaluationExpiredShown);
                Assert.True(UIState.Instance.WelcomeShown);
                // Reloading from storage shows the sign-in was removed from disk as well as from
                // memory.
                CyleRia.Api.ApiCredentials.ReloadInstance();
                Assert.False(CyleRia.Api.ApiCredentials.Instance.IsLoggedIn);
            }
        }
    }
}
