using System.Security.Principal;

namespace Utilizr.Windows
{
    public static class User
    {
        public static string GetCurrentUserSIDString()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return identity.User?.Value;
            }
        }
    }
}
