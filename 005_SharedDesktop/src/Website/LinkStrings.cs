// Stand-in for a table of hidden strings: the real values are not known here and are not
// decoded, so every member returns its own name.
namespace SharedDesktop.Website
{
    /// <summary>
    /// Each constant equals its own member name, so renaming a member also changes its value.
    /// </summary>
    public static class LinkStrings
    {
        public const string AccountAddReceive = nameof(AccountAddReceive);
        public const string AccountEmail = nameof(AccountEmail);
        public const string Ampersand = nameof(Ampersand);
        public const string BaseUrl = nameof(BaseUrl);
        public const string Billing = nameof(Billing);
        public const string CheckMalicious = nameof(CheckMalicious);
        public const string ContactSupport = nameof(ContactSupport);
        public const string CustomUrlMobileDownload = nameof(CustomUrlMobileDownload);
        public const string CustomUrlReviewEntity = nameof(CustomUrlReviewEntity);
        public const string Devices = nameof(Devices);
        public const string DevicesAddReceive = nameof(DevicesAddReceive);
        public const string DevicesCheckMalicious = nameof(DevicesCheckMalicious);
        public const string DevicesRealtimeProtection = nameof(DevicesRealtimeProtection);
        public const string FileProtocol = nameof(FileProtocol);
        public const string ForgotPassword = nameof(ForgotPassword);
        public const string HelpNotLoggedIn = nameof(HelpNotLoggedIn);
        public const string HelpProtocol = nameof(HelpProtocol);
        public const string HomeBaseUrl = nameof(HomeBaseUrl);
        public const string LoginUrl = nameof(LoginUrl);
        public const string ManageCi = nameof(ManageCi);
        public const string ManageDetachedAdblock = nameof(ManageDetachedAdblock);
        public const string ManageDetachedTotalAdblock = nameof(ManageDetachedTotalAdblock);
        public const string ManageKiller = nameof(ManageKiller);
        public const string Open = nameof(Open);
        public const string OpenLink = nameof(OpenLink);
        public const string OsMac = nameof(OsMac);
        public const string OsWindows = nameof(OsWindows);
        public const string ParamSeparator = nameof(ParamSeparator);
        public const string PostSignup = nameof(PostSignup);
        public const string PreRenewal = nameof(PreRenewal);
        public const string PrivacyPolicy = nameof(PrivacyPolicy);
        public const string PublicBaseUrl = nameof(PublicBaseUrl);
        public const string QueryParam = nameof(QueryParam);
        public const string QueryParamUrlProduct = nameof(QueryParamUrlProduct);
        public const string Renewal = nameof(Renewal);
        public const string SecureProtocol = nameof(SecureProtocol);
        public const string ServiceProtocol = nameof(ServiceProtocol);
        public const string ShopProtocol = nameof(ShopProtocol);
        public const string SsoQueryParam = nameof(SsoQueryParam);
        public const string SsoToken = nameof(SsoToken);
        public const string Terms = nameof(Terms);
        public const string TermsAutomaticRenewal = nameof(TermsAutomaticRenewal);
        public const string TermsManage = nameof(TermsManage);
        public const string UrlStringFormat = nameof(UrlStringFormat);
    }
}
