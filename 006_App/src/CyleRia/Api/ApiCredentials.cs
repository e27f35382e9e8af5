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
    /// Only members marked JsonProperty reach credentials.json; IsLoggedIn and the password
    /// accessors are never written.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ApiCredentials : Loadable<ApiCredentials>
    {
        [JsonProperty]
        public string Id { get; set; }

        [JsonProperty]
        public string ApiToken { get; set; }

        /// <summary>
        /// The SSO token sits in a private field saved under "SSOToken", so callers read it only
        /// through SSOToken() as a SecureString.
        /// </summary>
        [JsonProperty("SSOToken")]
        private string _ssoToken;

        [JsonProperty]
        public int SSOExpiryTimestamp { get; set; }

        [JsonProperty]
        public string SSOQueryParam { get; set; }

        [JsonProperty]
        public string EncryptedVpnPassword { get; set; }

        [JsonProperty]
        public string EncryptedVpnIkevPassword { get; set; }

        public bool IsLoggedIn => !string.IsNullOrEmpty(ApiToken);

        public string VpnPassword() => Decrypt(EncryptedVpnPassword);

        public string VpnIkevPassword() => Decrypt(EncryptedVpnIkevPassword);

        /// <summary>
        /// Each password is encrypted with a key from GenerateUniqueHardwareID, so reading it back
        /// needs the same ID. A null password stores null.
        /// </summary>
        public void SetVpnPasswords(string password, string ikevPassword)
        {
            EncryptedVpnPassword = password == null ? null : StringEncrypter.EncryptString(password, UniqueID.GenerateUniqueHardwareID());
            EncryptedVpnIkevPassword = ikevPassword == null ? null : StringEncrypter.EncryptString(ikevPassword, UniqueID.GenerateUniqueHardwareID());
        }

        private static string Decrypt(string encrypted)
        {
            // Empty or missing ciphertext returns null without a decrypt attempt.
            return string.IsNullOrEmpty(encrypted) ? null : StringEncrypter.DecryptString(encrypted, UniqueID.GenerateUniqueHardwareID());
        }

        public SecureString SSOToken()
        {
            var secure = new SecureString();
            // A null token gives an empty read-only SecureString instead of throwing.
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

        public void Clear()
        {
            Id = null;
            ApiToken = null;
            // The cleared token goes with expiry 0 and a null query param.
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
