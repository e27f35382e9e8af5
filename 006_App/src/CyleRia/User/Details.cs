using System.IO;
using Utilizr;
using Utilizr.Info;

namespace CyleRia.User
{
    /// <summary>
    /// The account holder's profile and VPN user names, as the API client stores them in
    /// details.json. Empty on a new install.
    /// </summary>
    public class Details : Loadable<Details>
    {
        public string Id { get; set; }

        public string EmailAddress { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The email address was made up at sign-up rather than given by the user.
        /// </summary>
        public bool IsAutoSignupEmailAddress { get; set; }

        public string VPNUsername { get; set; }

        public string VPNIkevUsername { get; set; }

        /// <summary>
        /// The user's location for VPN server choice, as "latitude,longitude".
        /// </summary>
        public string VpnUserLatLong { get; set; }

        /// <summary>
        /// The last VPN login was refused, so the next credentials fetch must bypass any cache.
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
