using System.IO;
using Utilizr;
using Utilizr.Info;

namespace CyleRia.User
{
    /// <summary>
    /// Saved as plain JSON in details.json. VPN passwords are kept encrypted in ApiCredentials
    /// instead.
    /// </summary>
    public class Details : Loadable<Details>
    {
        public string Id { get; set; }

        public string EmailAddress { get; set; }

        public string Name { get; set; }

        public bool IsAutoSignupEmailAddress { get; set; }

        public string VPNUsername { get; set; }

        public string VPNIkevUsername { get; set; }

        public string VpnUserLatLong { get; set; }

        /// <summary>
        /// Cleared whenever a VPN account reply is applied.
        /// </summary>
        public bool VpnAuthFailure { get; set; }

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
            return Path.Combine(AppInfo.DataDirectory, "details.json");
        }
    }
}
