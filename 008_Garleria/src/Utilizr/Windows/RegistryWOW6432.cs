using Microsoft.Win32;

namespace Utilizr.Windows
{
    public static class RegistryWOW6432
    {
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
