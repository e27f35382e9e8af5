/*
 * Sets up the REST client for the URL classification service, pointing it at a host built from the
 * brand's domain. The static fields hold platform, version and user status, computed once when the
 * type is first used. SetUserStatus overwrites the user fields, and because they are static the
 * change applies to every instance.
 */
using System;
using Branding.Desktop;
using Utilizr;
using Utilizr.Conversion;
using Utilizr.Crypto;
using Utilizr.Info;
using Utilizr.Rest;
using Utilizr.Reporting;
using CyleRia.User;
using Utilizr.Logging;

namespace Engine.Win.UrlBlock
{
    public class UrlApiClient : RestClient
    {
        private static string _os = Platform.IsWindows ? "windows" : (Platform.IsMac ? "macos" : (Platform.IsAndroid ? "android" : (Platform.IsIOS ? "ios" : "linux")));
        private static string _appVersion = SSApp.VERSION_STRING;
        private static string _osVer = Environment.OSVersion.Version.ToString();
        private static string _id = Hash.MD5(Details.Instance.Id);
        private static string _paid = Account.Instance.IsPaidAndNotExpired ? "1" : "0";
        public static string _auc = Account.Instance.CanUseAuc ? "1" : "0";

        public UrlApiClient() : base(new JsonRestSerializer())
        {
            ServiceUrl = "https://urlclassify-service." + Config.Instance.BrandUrl + "/api";
        }

        public void SetUserStatus(bool paid, bool canUseAuc, string userId)
        {
            _paid = paid ? "1" : "0";
            _auc = canUseAuc ? "1" : "0";
            // The user id is kept only as its MD5 hash.
            _id = Hash.MD5(userId);
        }
    }
}
