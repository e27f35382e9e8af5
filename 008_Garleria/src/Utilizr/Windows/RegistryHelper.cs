using System;
using System.Globalization;
using System.Linq;
using Microsoft.Win32;
using Utilizr.Logging;

namespace Utilizr.Windows
{
    public static class RegistryHelper
    {
        private const string LogCat = "registry";

        /// <summary>
        /// The path begins with a hive name or abbreviation, e.g. HKCU\Software\X. Any failure is
        /// logged and returns null.
        /// </summary>
        public static RegistryKey GetKeyFromPath(string path, string userSid = null, bool writable = false)
        {
            return GetKey(path, RegistryView.Default, userSid, writable);
        }

        /// <summary>
        /// Same as the overload above, with a different argument order.
        /// </summary>
        public static RegistryKey GetKeyFromPath(string path, bool writable, string userSid)
        {
            return GetKey(path, RegistryView.Default, userSid, writable);
        }

        /// <summary>
        /// Uses the chosen 32- or 64-bit view instead of the process default.
        /// </summary>
        public static RegistryKey GetKeyFromPath(string path, bool use32BitView, string userSid, bool writable)
        {
            return GetKey(path, use32BitView ? RegistryView.Registry32 : RegistryView.Registry64, userSid, writable);
        }

        /// <summary>
        /// Parses a text value into the type that the registry kind stores.
        /// </summary>
        public static object ConvertToCorrectType(string value, RegistryValueKind kind)
        {
            switch (kind)
            {
                case RegistryValueKind.DWord:
                    // Parsing as long and then truncating accepts both signed and unsigned 32-bit
                    // text, so "4294967295" becomes -1.
                    return unchecked((int)long.Parse(value, CultureInfo.InvariantCulture));
                case RegistryValueKind.QWord:
                    return long.Parse(value, CultureInfo.InvariantCulture);
                case RegistryValueKind.MultiString:
                    // Accepts either CRLF or LF as the separator.
                    return (value ?? string.Empty).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                case RegistryValueKind.Binary:
                    // Non-hex characters are dropped and an odd final digit is ignored, so "0A-ff
                    // 1" gives 0x0A and 0xFF.
                    string hex = new string((value ?? string.Empty).Where(Uri.IsHexDigit).ToArray());
                    return Enumerable.Range(0, hex.Length / 2)
                        .Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16))
                        .ToArray();
                default:
                    return value;
            }
        }

        public static RegistryValueKind GetRegistryValueKind(string kind)
        {
            // Matching ignores case; an unknown name gives Unknown.
            return Enum.TryParse(kind, true, out RegistryValueKind result) ? result : RegistryValueKind.Unknown;
        }

        private static RegistryKey GetKey(string path, RegistryView view, string userSid, bool writable)
        {
            try
            {
                RegistryKey baseKey = OpenBaseKey(path, userSid, view, out string subPath);
                // A bare hive path returns the base key itself, which the caller then owns.
                if (subPath.Length == 0)
                    return baseKey;

                // The base key is closed once the subkey is opened; the subkey stays valid.
                using (baseKey)
                {
                    // Writable opens create missing keys, while read-only opens return null for a
                    // missing key.
                    return writable
                        ? baseKey.CreateSubKey(subPath, RegistryKeyPermissionCheck.ReadWriteSubTree)
                        : baseKey.OpenSubKey(subPath, false);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, "Cannot open registry key [{0}] (writable={1}, view={2})", path, writable, view);
                return null;
            }
        }

        internal static RegistryKey OpenBaseKey(string path, string userSid, RegistryView view, out string subPath)
        {
            // Leading and trailing backslashes are ignored, and the first segment is the root. A
            // null or empty path yields the HKLM root.
            string trimmed = (path ?? string.Empty).Trim('\\');
            int slash = trimmed.IndexOf('\\');
            string root = slash < 0 ? trimmed : trimmed.Substring(0, slash);
            subPath = slash < 0 ? string.Empty : trimmed.Substring(slash + 1);

            RegistryHive hive;
            switch (root.ToUpperInvariant())
            {
                case "HKEY_CLASSES_ROOT":
                case "HKCR":
                    hive = RegistryHive.ClassesRoot;
                    break;
                case "HKEY_CURRENT_USER":
                case "HKCU":
                    hive = RegistryHive.CurrentUser;
                    break;
                case "HKEY_LOCAL_MACHINE":
                case "HKLM":
                    hive = RegistryHive.LocalMachine;
                    break;
                case "HKEY_USERS":
                case "HKU":
                    hive = RegistryHive.Users;
                    break;
                case "HKEY_CURRENT_CONFIG":
                case "HKCC":
                    hive = RegistryHive.CurrentConfig;
                    break;
                // An unknown root is treated as part of a path under HKLM, so "Software\X" opens
                // HKLM\Software\X.
                default:
                    hive = RegistryHive.LocalMachine;
                    subPath = trimmed;
                    break;
            }

            // With a SID, HKCU maps to that user's hive, so HKCU\Software becomes
            // HKEY_USERS\{sid}\Software.
            if (hive == RegistryHive.CurrentUser && !string.IsNullOrEmpty(userSid))
            {
                hive = RegistryHive.Users;
                // A bare HKCU path becomes the SID key itself.
                subPath = subPath.Length == 0 ? userSid : userSid + "\\" + subPath;
            }

            return RegistryKey.OpenBaseKey(hive, view);
        }
    }
}
