using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Utilizr
{
    public static class SecureStringEx
    {
        public static string ToUnsecureString(this SecureString secure)
        {
            if (secure == null)
                return null;

            IntPtr ptr = Marshal.SecureStringToGlobalAllocUnicode(secure);
            try
            {
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                // The unmanaged copy is zeroed and freed even if the conversion throws. The
                // returned managed string is not zeroed.
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }
    }
}
