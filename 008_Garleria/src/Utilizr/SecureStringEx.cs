using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Utilizr
{
    /// <summary>
    /// Reads a SecureString back into a plain string.
    /// </summary>
    public static class SecureStringEx
    {
        /// <summary>
        /// Null gives null.
        /// </summary>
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
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }
    }
}
