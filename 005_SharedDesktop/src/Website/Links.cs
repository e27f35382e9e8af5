/*
 * Builds the brand-specific web links the desktop app opens, and opens them in the system browser.
 * Each property joins a LinkStrings prefix, Config.Instance.BrandUrl and a path suffix. Many
 * properties wrap a target address in a login address, with the target escaped as one data value.
 * GetUrl maps an SS_URL value to one of these properties. The public entry points then either add
 * only origin tracking parameters, or first add the single sign-on token from
 * Loadable<ApiCredentials>.Instance and then the origin parameters. The login paths open the
 * browser first and then ask the API client held in the AppState to refresh the token if it is
 * missing or expired.
 */
using System;
using Branding.Desktop;
using System.Diagnostics;
using System.Linq;
using CyleRia;
using CyleRia.Api;
using CyleRia.Api.Requests;
using SharedDesktop.Account;
using Utilizr;
using Utilizr.Async;
using Utilizr.Conversion;
using Utilizr.Info;
using Utilizr.Logging;

namespace SharedDesktop.Website
{
    public class Links
    {
        /// <summary>
        /// Used only by UpdateLoginToken, to reach the API client that sends the refresh request.
        /// </summary>
        AppState _appState;

        /// <summary>
        /// Static because it reads only static configuration. GetUrl returns it for any SS_URL
        /// value that has no case of its own.
        /// </summary>
        public static string HomeUrl
        {
            get { return LinkStrings.HomeBaseUrl + Config.Instance.BrandUrl; }
        }

        /// <summary>
        /// Every property is recomputed on each read, so a change to Config.Instance.BrandUrl shows
        /// up in the next link without rebuilding this object. DataBreachResults builds on this
        /// value.
        /// </summary>
        public string AccountUrl
        {
            get { return LinkStrings.BaseUrl + Config.Instance.BrandUrl; }
        }

        public string ForgotPassword
        {
            get { return LinkStrings.FileProtocol + Config.Instance.BrandUrl + LinkStrings.ForgotPassword; }
        }

        public string Signup
        {
            get { return LinkStrings.ServiceProtocol + Config.Instance.BrandUrl; }
        }

        public string HelpNotLoggedIn
        {
            get { return LinkStrings.HelpProtocol + Config.Instance.BrandUrl + LinkStrings.HelpNotLoggedIn; }
        }

        /// <summary>
        /// The help page is passed as the redirect target of the login address. EscapeDataString
        /// turns its own '?', '&amp;' and '/' into percent codes, so they stay part of the one
        /// value and are not read as parameters of the outer login address.
        /// </summary>
        public string Help
        {
            get { return LinkStrings.FileProtocol + Config.Instance.BrandUrl + LinkStrings.LoginUrl + Uri.EscapeDataString(HelpNotLoggedIn); }
        }

        public string Upgrade
        {
            get { return LinkStrings.ShopProtocol + Config.Instance.BrandUrl; }
        }

        public string Terms
        {
            get { return LinkStrings.SecureProtocol + Config.Instance.BrandUrl + LinkStrings.Terms; }
        }

        public string TermsAutomaticRenewal
        {
            get { return LinkStrings.SecureProtocol + Config.Instance.BrandUrl + LinkStrings.TermsAutomaticRenewal; }
        }

        public string TermsCancelRenewal
        {
            get { return LinkStrings.SecureProtocol + Config.Instance.BrandUrl + LinkStrings.TermsManage; }
        }

        public string PrivacyPolicy
        {
            get { return LinkStrings.SecureProtocol + Config.Instance.BrandUrl + LinkStrings.PrivacyPolicy; }
        }

        public string PostSignup
        {
            get { return LinkStrings.SecureProtocol + Config.Instance.BrandUrl + LinkStrings.PostSignup; }
        }

        /// <summary>
        /// Same wrapping pattern as Help, but the inner target is the account add page with a plan
        /// code appended. The plan code sits inside the escaped part, so it belongs to the redirect
        /// target and not to the login address.
        /// </summary>
        public string AddDevice
        {
            get { return LinkStrings.FileProtocol + Config.Instance.BrandUrl + LinkStrings.LoginUrl + Uri.EscapeDataString(LinkStrings.BaseUrl + Config.Instance.BrandUrl + LinkStrings.AccountAddReceive + PlanCodes.AdditionalDevices); }
        }

        public string VpnAddDevice
        {
            get { return LinkStrings.FileProtocol + Config.Instance.BrandUrl + LinkStrings.LoginUrl + Uri.EscapeDataString(LinkStrings.BaseUrl + Config.Instance.BrandUrl + LinkStrings.DevicesRealtimeProtection); }
        }

        public string VpnUpgrade
        {
            get { return LinkStrings.FileProtocol + Config.Instance.BrandUrl + LinkStrings.LoginUrl + Uri.EscapeDataString(LinkStrings.BaseUrl + Config.Instance.BrandUrl + LinkStrings.AccountAddReceive + PlanCodes.Vpn); }
        }

        public string VpnLearnMore
        {
            get { return LinkStrings.SecureProtocol + Config.Instance.BrandUrl + LinkStrings.ManageKiller; }
        }

        public string AdBlockUpgrade
        {
            get { return LinkStrings.FileProtocol + Config.Instance.BrandUrl + LinkStrings.LoginUrl + Uri.EscapeDataString(LinkStrings.BaseUrl + Config.Instance.BrandUrl + LinkStrings.AccountAddReceive + PlanCodes.AdBlock); }
        }

        /// <summary>
        /// Reuses AdBlockInstallWithoutLogin as its redirect target, so the direct and logged-in
        /// install links cannot drift apart. TotalAdBlockInstall pairs with its own WithoutLogin
        /// property in the same way.
        /// </summary>
        public string AdBlockInstall
        {
            get { return LinkStrings.FileProtocol + Config.Instance.BrandUrl + LinkStrings.LoginUrl + Uri.EscapeDataString(AdBlockInstallWithoutLogin); }
        }

        public string AdBlockInstallWithoutLogin
        {
            get { return LinkStrings.BaseUrl + Config.Instance.BrandUrl + LinkStrings.ManageDetachedAdblock; }
        }

        public string TotalAdBlockInstall
        {
            get { return LinkStrings.FileProtocol + Config.Instance.BrandUrl + LinkStrings.LoginUrl + Uri.EscapeDataString(TotalAdBlockInstallWithoutLogin); }
        }

        public string TotalAdBlockInstallWithoutLogin
        {
            get { return LinkStrings.BaseUrl + Config.Instance.BrandUrl + LinkStrings.ManageDetachedTotalAdblock; }
        }

        public string PwdVaultUpgrade
        {
            get { return LinkStrings.FileProtocol + Config.Instance.BrandUrl + LinkStrings.LoginUrl + Uri.EscapeDataString(LinkStrings.BaseUrl + Config.Instance.BrandUrl + LinkStrings.AccountAddReceive + PlanCodes.PwdVault); }
        }

        public string IdProtectUpgrade
        {
            get { return LinkStrings.FileProtocol + Config.Instance.BrandUrl + LinkStrings.LoginUrl + Uri.EscapeDataString(LinkStrings.BaseUrl + Config.Instance.BrandUrl + LinkStrings.AccountAddReceive + PlanCodes.IdProtect); }
        }

        public string IdProtectManage
        {
            get { return LinkStrings.BaseUrl + Config.Instance.BrandUrl + LinkStrings.ManageCi; }
        }

        public string ContactSupport
        {
            get { return LinkStrings.HelpProtocol + Config.Instance.BrandUrl + LinkStrings.ContactSupport; }
        }

        public string Billing
        {
            get { return LinkStrings.BaseUrl + Config.Instance.BrandUrl + LinkStrings.Billing; }
        }

        public string PreRenewal
        {
            get { return LinkStrings.BaseUrl + Config.Instance.BrandUrl + LinkStrings.PreRenewal; }
        }

        public string Renewal
        {
            get { return LinkStrings.BaseUrl + Config.Instance.BrandUrl + LinkStrings.Renewal; }
        }

        public string ManageEmail
        {
            get { return LinkStrings.BaseUrl + Config.Instance.BrandUrl + LinkStrings.AccountEmail; }
        }

        public string Review
        {
            get { return LinkStrings.BaseUrl + Config.Instance.BrandUrl + LinkStrings.CustomUrlReviewEntity; }
        }

        public string ManageDevices
        {
            get { return LinkStrings.BaseUrl + Config.Instance.BrandUrl + LinkStrings.Devices; }
        }

        public string SubmitMaliciousWebsite
        {
            get { return LinkStrings.PublicBaseUrl + Config.Instance.BrandUrl + LinkStrings.CheckMalicious; }
        }

        /// <summary>
        /// Appends to AccountUrl rather than repeating its prefix and brand parts.
        /// </summary>
        public string DataBreachResults
        {
            get { return AccountUrl + LinkStrings.DevicesCheckMalicious; }
        }

        public string MobileDownload
        {
            get { return LinkStrings.BaseUrl + Config.Instance.BrandUrl + LinkStrings.CustomUrlMobileDownload; }
        }

        public string FamilyFriendsShare
        {
            get { return LinkStrings.BaseUrl + Config.Instance.BrandUrl + LinkStrings.DevicesAddReceive; }
        }

        public Links(AppState appState)
        {
            _appState = appState;
        }

        /// <summary>
        /// Plain lookup with no token or tracking parameters. SS_URL.HOME shares the ManageDevices
        /// case, so it returns ManageDevices. HomeUrl is reached only through the default branch.
        /// </summary>
        string GetUrl(SS_URL url)
        {
            switch (url)
            {
                case SS_URL.ACCOUNT: return AccountUrl;
                case SS_URL.FORGOT_PASSWORD: return ForgotPassword;
                case SS_URL.UPGRADE: return Upgrade;
                case SS_URL.HELP: return Help;
                case SS_URL.HELP_NOT_LOGGED_IN: return HelpNotLoggedIn;
                case SS_URL.SIGNUP: return Signup;
                case SS_URL.TERMS: return Terms;
                case SS_URL.TERMS_AUTO_RENEW: return TermsAutomaticRenewal;
                case SS_URL.TERMS_CANCEL_RENEW: return TermsCancelRenewal;
                case SS_URL.PRIVACY: return PrivacyPolicy;
                case SS_URL.POST_SIGNUP: return PostSignup;
                case SS_URL.ADD_DEVICE: return AddDevice;
                case SS_URL.VPN_ADD_DEVICE: return VpnAddDevice;
                case SS_URL.CONTACT_SUPPORT: return ContactSupport;
                case SS_URL.VPN_UPGRADE: return VpnUpgrade;
                case SS_URL.VPN_LEARN_MORE: return VpnLearnMore;
                case SS_URL.ADBLOCK_UPGRADE: return AdBlockUpgrade;
                case SS_URL.PWD_VAULT_UPGRADE: return PwdVaultUpgrade;
                case SS_URL.BILLING: return Billing;
                case SS_URL.ADBLOCK_INSTALL: return AdBlockInstall;
                case SS_URL.TOTAL_ADBLOCK_INSTALL: return TotalAdBlockInstall;
                case SS_URL.ID_PROTECT_UPGRADE: return IdProtectUpgrade;
                case SS_URL.ID_PROTECT_MANAGE: return IdProtectManage;
                case SS_URL.PRE_RENEWAL: return PreRenewal;
                case SS_URL.RENEWAL: return Renewal;
                case SS_URL.MANAGE_EMAIL: return ManageEmail;
                case SS_URL.REVIEW: return Review;
                case SS_URL.HOME:
                case SS_URL.MANAGE_DEVICES: return ManageDevices;
                case SS_URL.SUBMIT_MALICIOUS_URL: return SubmitMaliciousWebsite;
                case SS_URL.DATA_BREACH_RESULTS: return DataBreachResults;
                case SS_URL.MOBILE_DOWNLOAD: return MobileDownload;
                case SS_URL.FRIENDS_FAMILY_SHARE: return FamilyFriendsShare;
                default: return HomeUrl;
            }
        }

        /// <summary>
        /// Adds origin and action parameters without a login token. If origin is UNKNOWN, the link
        /// comes back unchanged.
        /// </summary>
        public string GetFullWebsiteLink(SS_URL url, SS_URL_ORIGIN origin = 0, SS_URL_ACTION action = 0)
        {
            string fullUrl = GetUrl(url);
            fullUrl = AddOriginQueryParam(fullUrl, origin, action);

            return fullUrl;
        }

        /// <summary>
        /// Opens the link without signing the user in, and never triggers a token refresh.
        /// </summary>
        public void GoToWebsite(SS_URL url, SS_URL_ORIGIN origin = 0, SS_URL_ACTION action = 0)
        {
            string fullUrl = GetFullWebsiteLink(url, origin, action);

            OpenBrowser(fullUrl);
        }

        /// <summary>
        /// Each extra query parameter must be written as "name=value". The enum is resolved here,
        /// and the private overload does the token, parameter, browser and refresh steps.
        /// </summary>
        public void LoginToWebsite(SS_URL url, SS_URL_ORIGIN origin = 0, SS_URL_ACTION action = 0, params string[] queryParams)
        {
            string fullUrl = GetUrl(url);
            LoginToWebsite(fullUrl, origin, action, queryParams);
        }

        /// <summary>
        /// The URL is resolved on the calling thread. Reading the token, opening the browser and
        /// any refresh request then run through AsyncHelper.BeginExecute, so this method returns
        /// before the browser opens.
        /// </summary>
        public void LoginToWebsiteAsync(SS_URL url, SS_URL_ORIGIN origin = 0, SS_URL_ACTION action = 0, params string[] queryParams)
        {
            string fullUrl = GetUrl(url);
            AsyncHelper.BeginExecute(delegate {
                LoginToWebsite(fullUrl, origin, action, queryParams);
            });
        }

        /// <summary>
        /// Gives the same token-plus-origin link that LoginToWebsite opens, but does not open it or
        /// refresh the token. It also takes no extra query parameters.
        /// </summary>
        public string GetFullLoginLink(SS_URL url, SS_URL_ORIGIN origin = 0, SS_URL_ACTION action = 0)
        {
            string fullUrl = GetUrl(url);
            return AddLoginToken(fullUrl, origin, action, out _, out _);
        }

        //Same as the LoginToWebsite() method, but does not open the browser. Rather, it just returns the url with the auto login token
        public string AddLoginToken(string url, SS_URL_ORIGIN origin = 0, SS_URL_ACTION action = 0)
        {
            return AddLoginToken(url, origin, action, out _, out _);
        }

        /// <summary>
        /// The parameter name comes from the stored credentials, and LinkStrings.SsoQueryParam is
        /// used when that is empty. If the URL already holds a query marker, the name's leading '?'
        /// is trimmed and LinkStrings.Ampersand is put in front, so the token joins the existing
        /// query.
        /// </summary>
        string AddLoginToken(string url, SS_URL_ORIGIN origin, SS_URL_ACTION action, out string token, out DateTime expires)
        {
            string fullUrl = url;
            token = Loadable<ApiCredentials>.Instance.SSOToken().ToUnsecureString();
            expires = Loadable<ApiCredentials>.Instance.SSOExpiryTimestamp.ToDateTime(DateTimeKind.Utc);

            string queryParam = Loadable<ApiCredentials>.Instance.SSOQueryParam;
            queryParam = string.IsNullOrEmpty(queryParam) ? LinkStrings.SsoQueryParam : queryParam;
            if (url.Contains(LinkStrings.QueryParam))
            {
                queryParam = LinkStrings.Ampersand + queryParam.TrimStart('?');
            }

            // The null-conditional check treats a null token like an empty one. If the token is
            // missing, or its expiry is now or in the past, the URL gets no token but still gets
            // origin parameters below.
            if (token?.Length > 0 && expires > DateTime.UtcNow)
            {
                // The token is escaped so any reserved characters in it cannot split or end the
                // query value. The out parameter then holds this escaped form.
                token = Uri.EscapeDataString(token);
                fullUrl = url + queryParam + token;
            }
            // Origin parameters are added after the token, so AddOriginQueryParam sees the query
            // the token started and joins with an ampersand.
            fullUrl = AddOriginQueryParam(fullUrl, origin, action);

            return fullUrl;
        }

        /// <summary>
        /// The token and origin parameters are added first. The extra pairs are appended after
        /// them.
        /// </summary>
        void LoginToWebsite(string url, SS_URL_ORIGIN origin, SS_URL_ACTION action, params string[] queryParams)
        {
            string fullUrl = AddLoginToken(url, origin, action, out _, out _);
            foreach (var queryParam in queryParams)
            {
                // Only items that split into exactly two parts are used. Input such as "flag" or
                // "a=b=c" is skipped without any message.
                var queryPair = queryParam.Split('=');
                if (queryPair.Length == 2)
                {
                    // The name and value are escaped separately so the '=' between them stays a
                    // real separator.
                    string queryValue = Uri.EscapeDataString(queryPair[0]) + LinkStrings.ParamSeparator + Uri.EscapeDataString(queryPair[1]);
                    // Picks the joiner by checking for a literal '?'. For example, "x=1" becomes
                    // "?x=1" on a bare address and "&x=1" after a token.
                    fullUrl = (fullUrl.Contains('?') ? fullUrl + LinkStrings.Ampersand : fullUrl + LinkStrings.QueryParam) + queryValue;
                }
            }

            // The current token is already in the URL. A refresh afterwards only affects links
            // built later.
            OpenBrowser(fullUrl);
            UpdateLoginToken();
        }

        /// <summary>
        /// Uses the same token and expiry reads as AddLoginToken. It sends an AutoLoginRequest
        /// through BeginExecuteRequest and does not wait for the result.
        /// </summary>
        private void UpdateLoginToken()
        {
            string token = Loadable<ApiCredentials>.Instance.SSOToken().ToUnsecureString();
            var expires = Loadable<ApiCredentials>.Instance.SSOExpiryTimestamp.ToDateTime(DateTimeKind.Utc);
            if (string.IsNullOrEmpty(token) || expires < DateTime.UtcNow)
            {
                _appState.APIClient.BeginExecuteRequest(new AutoLoginRequest());
            }
        }

        /// <summary>
        /// Wraps any caller-supplied address in the brand login address, with the address escaped
        /// as one value, then follows the normal login path without extra query parameters.
        /// </summary>
        public void LoginAndRedirect(string redirectUrl, SS_URL_ORIGIN origin = 0, SS_URL_ACTION action = 0)
        {
            var fullUrl = LinkStrings.FileProtocol + Config.Instance.BrandUrl + LinkStrings.LoginUrl + Uri.EscapeDataString(redirectUrl);
            LoginToWebsite(fullUrl, origin, action);
        }

        /// <summary>
        /// The link must contain the LinkStrings.SsoToken placeholder for the token to be inserted.
        /// If the token is empty, the link opens with the placeholder unchanged. No expiry check is
        /// made here; the refresh step afterwards still runs.
        /// </summary>
        public void OpenExperianSSO(string link)
        {
            var token = Loadable<ApiCredentials>.Instance.SSOToken().ToUnsecureString();
            if (token.IsNotNullOrEmpty())
            {
                link = link.Replace(LinkStrings.SsoToken, token);
            }
            OpenBrowser(link);
            UpdateLoginToken();
        }

        public void OpenBrowser(string url, string browserExeName = null)
        {
            try
            {
                // With UseShellExecute set to true, the operating system opens the URL with its
                // default handler instead of running it as a program path.
                var startInfo = new ProcessStartInfo(url)
                {
                    UseShellExecute = true
                };
                Process.Start(startInfo);
            }
            catch (Exception e)
            {
                // Failures are logged and not rethrown, so callers carry on. For example,
                // UpdateLoginToken still runs after a failed open.
                Log.Exception(LinkStrings.Open, e, LinkStrings.OpenLink);
            }
        }

        //Add query params to know where the download link came from
        string AddOriginQueryParam(string fullUrl, SS_URL_ORIGIN origin, SS_URL_ACTION action)
        {
            // With no known origin, no tracking parameters are added.
            if (origin == SS_URL_ORIGIN.UNKNOWN)
                return fullUrl;

            // Checking for an existing query lets these parameters follow a token or other
            // parameters that were already added.
            string queryOpenCharacter = fullUrl.Contains(LinkStrings.QueryParam) ? LinkStrings.Ampersand : LinkStrings.QueryParam;
            // Any platform other than Windows is reported with the Mac value.
            string operatingSystem = Platform.IsWindows ? LinkStrings.OsWindows : LinkStrings.OsMac;

            // Five values fill the LinkStrings.UrlStringFormat template: the URL, the joiner,
            // origin, action and operating system.
            string formattedUrl = string.Format(LinkStrings.UrlStringFormat, fullUrl, queryOpenCharacter, origin, action, operatingSystem);

            // Only the origins listed here add a product parameter with a plan code. Several
            // origins share one code; for example, all three VPN connect buttons add
            // PlanCodes.Vpn. Every other origin gets no product parameter.
            switch (origin)
            {
                case SS_URL_ORIGIN.ADD_DEVICE:
                    formattedUrl += LinkStrings.QueryParamUrlProduct + PlanCodes.AdditionalDevices;
                    break;

                case SS_URL_ORIGIN.WD_DASH_ACTIVE:
                    formattedUrl += LinkStrings.QueryParamUrlProduct + PlanCodes.RealtimeProtection;
                    break;

                case SS_URL_ORIGIN.BM_DASH_ACTIVE:
                    formattedUrl += LinkStrings.QueryParamUrlProduct + PlanCodes.BrowserManager;
                    break;

                case SS_URL_ORIGIN.FS_REFINE_FREE_WIPE_BTN:
                    formattedUrl += LinkStrings.QueryParamUrlProduct + PlanCodes.FileShredder;
                    break;

                case SS_URL_ORIGIN.VPN_CONNECT_BTN_DASH:
                case SS_URL_ORIGIN.VPN_CONNECT_BTN_AUTO:
                case SS_URL_ORIGIN.VPN_CONNECT_BTN_TASKBAR:
                    formattedUrl += LinkStrings.QueryParamUrlProduct + PlanCodes.Vpn;
                    break;

                case SS_URL_ORIGIN.AB_TOTALADBLOCK_DASH:
                case SS_URL_ORIGIN.AB_TOTALADBLOCK_SETTINGS:
                case SS_URL_ORIGIN.AB_TOTALADBLOCK_FILTER:
                    formattedUrl += LinkStrings.QueryParamUrlProduct + PlanCodes.AdBlock;
                    break;

                case SS_URL_ORIGIN.PV_DONE_DASH:
                case SS_URL_ORIGIN.PV_STATUS_REFRESH_DASH:
                case SS_URL_ORIGIN.PV_SETTINGS:
                    formattedUrl += LinkStrings.QueryParamUrlProduct + PlanCodes.PwdVault;
                    break;

                case SS_URL_ORIGIN.ID_PROTECT_ADD_BTN:
                case SS_URL_ORIGIN.ID_PROTECT_OK_BTN:
                case SS_URL_ORIGIN.ID_PROTECT_SETTINGS:
                    formattedUrl += LinkStrings.QueryParamUrlProduct + PlanCodes.IdProtect;
                    break;
            }

            return formattedUrl;
        }

    }
}
