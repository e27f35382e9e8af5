using Microsoft.Win32;

namespace Utilizr.Windows
{
    /// <summary>
    /// Opens a subkey in a chosen registry view (32-bit, i.e. Wow6432Node, or 64-bit), whatever view
    /// the parent key was opened in.
    /// </summary>
    public static class RegistryWOW6432
    {
        /// <summary>
        /// Like RegistryKey.OpenSubKey: null when the subkey is missing.
        /// </summary>
        public static RegistryKey OpenSubKeyWow6432(this RegistryKey parent, string subKey, bool writable, bool use32BitView)
        {
            RegistryView view = use32BitView ? RegistryView.Registry32 : RegistryView.Registry64;
            using (RegistryKey baseKey = RegistryHelper.OpenBaseKey(parent.Name, null, view, out string parentPath))
            {
                string path = parentPath.Length == 0 ? subKey : parentPath + "\\" + subKey;
                return baseKey.OpenSubKey(path, writable);
            }
        }
    }
}
