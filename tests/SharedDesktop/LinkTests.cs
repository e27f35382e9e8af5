using System;
using Branding.Desktop;
using CyleRia;
using CyleRia.Api;
using SharedDesktop;
using SharedDesktop.Website;
using Utilizr.Conversion;
using Utilizr.Info;
using Xunit;

namespace Security.Tests.Shared
{
    public class LinkTests
    {
        public LinkTests() => TestEnvironment.Use();

        /// <summary>
        /// The os value in the query follows the platform the tests run on.
        /// </summary>
        private static string Os => Platform.IsWindows ? LinkStrings.OsWindows : LinkStrings.OsMac;

        [Fact]
        public void ALinkIsBuiltForAPageAndAnOrigin()
        {
            using (new Local(servers: false))
            {
                // With no servers, Local only resets stored settings and credentials, so links
                // come from the default config.
                var links = new AppState(new Version(5, 15, 69), null).WebsiteLinks;

                // The upgrade page is a login link whose target is the escaped account add/receive
                // URL for the VPN plan.
                string upgrade = LinkStrings.FileProtocol + Config.Instance.BrandUrl + LinkStrings.LoginUrl
                    + Uri.EscapeDataString(LinkStrings.BaseUrl + Config.Instance.BrandUrl + LinkStrings.AccountAddReceive + PlanCodes.Vpn);
                Assert.Equal(string.Format(LinkStrings.UrlStringFormat, upgrade, LinkStrings.QueryParam, SS_URL_ORIGIN.VPN_CONNECT_BTN_DASH, SS_URL_ACTION.CHECKOUT, Os)
                        + LinkStrings.QueryParamUrlProduct + PlanCodes.Vpn,
                    links.GetFullWebsiteLink(SS_URL.VPN_UPGRADE, SS_URL_ORIGIN.VPN_CONNECT_BTN_DASH, SS_URL_ACTION.CHECKOUT));

                // No origin: the page alone; a page without its own case: the home page.
                Assert.Equal(LinkStrings.BaseUrl + Config.Instance.BrandUrl, links.GetFullWebsiteLink(SS_URL.ACCOUNT));
                // -1 matches no SS_URL member, so the link falls back to the home page.
                Assert.Equal(LinkStrings.HomeBaseUrl + Config.Instance.BrandUrl, links.GetFullWebsiteLink((SS_URL)(-1)));
                Assert.Equal(string.Format(LinkStrings.UrlStringFormat, links.Billing, LinkStrings.QueryParam, SS_URL_ORIGIN.NA, SS_URL_ACTION.NONE, Os),
                    links.GetFullWebsiteLink(SS_URL.BILLING, SS_URL_ORIGIN.NA));
            }
        }

        [Fact]
        public void TheSignOnTokenIsAddedOnlyWhileItIsValid()
        {
            using (new Local(servers: false))
            {
                var links = new Links(null);
                string account = LinkStrings.BaseUrl + Config.Instance.BrandUrl;

                // "a+b/c" checks escaping: + and / must become %2B and %2F. An expiry 5 minutes
                // ahead counts as valid.
                ApiCredentials.Instance.SetSSOToken("a+b/c", DateTime.UtcNow.AddMinutes(5).ToUnixTimestamp());
                Assert.Equal(account + LinkStrings.SsoQueryParam + "a%2Bb%2Fc", links.GetFullLoginLink(SS_URL.ACCOUNT));

                // The third argument replaces the query prefix put in front of the token.
                ApiCredentials.Instance.SetSSOToken("a+b/c", DateTime.UtcNow.AddMinutes(5).ToUnixTimestamp(), "?sso=");
                Assert.Equal(account + "?sso=a%2Bb%2Fc", links.GetFullLoginLink(SS_URL.ACCOUNT));
                // A URL that already has a query gets the token after an ampersand.
                Assert.Equal(account + LinkStrings.QueryParam + LinkStrings.Ampersand + "sso=a%2Bb%2Fc", links.AddLoginToken(account + LinkStrings.QueryParam));

                // A token that expired a minute ago is left out entirely.
                ApiCredentials.Instance.SetSSOToken("a+b/c", DateTime.UtcNow.AddMinutes(-1).ToUnixTimestamp());
                Assert.Equal(account, links.GetFullLoginLink(SS_URL.ACCOUNT));
            }
        }
    }
}
