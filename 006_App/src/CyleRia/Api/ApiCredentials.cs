using System.IO;
using System.Security;
using Newtonsoft.Json;
using Utilizr;
using Utilizr.Crypto;
using Utilizr.Hardware;
using Utilizr.Info;

namespace CyleRia.Api
{
    /// <summary>
    /// What signs this install in to the account service, kept in credentials.json: the API token
    /// sent with authenticated calls, and the single sign-on token that website links carry.
    /// With nothing stored the app is signed out.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ApiCredentials : Loadable<ApiCredentials>
    {
        [JsonProperty]
        public string ApiToken { get; set; }

        [JsonProperty("SSOToken")]
        private string _ssoToken;

        /// <summary>
        /// Unix seconds (UTC) after which the SSO token is no longer accepted.
        /// </summary>
        [JsonProperty]
        public int SSOExpiryTimestamp { get; set; }

        /// <summary>
        /// Name of the query parameter the SSO token goes in; empty for the site's default.
        /// </summary>
        [JsonProperty]
        public string SSOQueryParam { get; set; }

        /// <summary>
        /// The VPN passwords, encrypted with a key of this machine.
        /// </summary>
        [JsonProperty]
        public string EncryptedVpnPassword { get; set; }

        [JsonProperty]
        public string EncryptedVpnIkevPassword { get; set; }

        public bool IsLoggedIn => !string.IsNullOrEmpty(ApiToken);

        public string VpnPassword() => Decrypt(EncryptedVpnPassword);

        public string VpnIkevPassword() => Decrypt(EncryptedVpnIkevPassword);

        public void SetVpnPasswords(string password, string ikevPassword)
        {
            EncryptedVpnPassword = password == null ? null : StringEncrypter.EncryptString(password, UniqueID.GenerateUniqueHardwareID());
            EncryptedVpnIkevPassword = ikevPassword == null ? null : StringEncrypter.EncryptString(ikevPassword, UniqueID.GenerateUniqueHardwareID());
        }

        private static string Decrypt(string encrypted)
        {
            return string.IsNullOrEmpty(encrypted) ? null : StringEncrypter.DecryptString(encrypted, UniqueID.GenerateUniqueHardwareID());
        }

        public SecureString SSOToken()
        {
            var secure = new SecureString();
            foreach (char c in _ssoToken ?? string.Empty)
                secure.AppendChar(c);
            secure.MakeReadOnly();
            return secure;
        }

        public void SetSSOToken(string token, int expiryTimestamp, string queryParam = null)
        {
            _ssoToken = token;
            SSOExpiryTimestamp = expiryTimestamp;
            SSOQueryParam = queryParam;
        }

        /// <summary>
        /// Forgets every token, as on logout.
        /// </summary>
        public void Clear()
        {
            ApiToken = null;
            SetSSOToken(null, 0);
            SetVpnPasswords(null, null);
        }

        protected override string CustomDeserializeStep(string source)
        {
            return source;
        }

        protected override string CustomSerializeStep(string source)
        {
            return source;
        }

        protected override string getLoadPath()
        {
            return Path.Combine(AppInfo.DataDirectory, "credentials.json");
        }
    }
}
