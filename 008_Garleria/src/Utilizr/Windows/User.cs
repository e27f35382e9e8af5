using System.Security.Principal;

namespace Utilizr.Windows
{
    /// <summary>
    /// The account the program runs under.
    /// </summary>
    public static class User
    {
        /// <summary>
        /// The SID of the current account, as "S-1-5-21-...".
        /// </summary>
        public static string GetCurrentUserSIDString()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return identity.User?.Value;
            }
        }
    }
}
