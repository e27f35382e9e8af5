using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Utilizr.Logging;

namespace AviraLib
{
    /// <summary>
    /// Finds known antivirus products by the display names listed under the uninstall registry
    /// keys.
    /// </summary>
    public static class ConflictingAntivirusCheck
    {
        private const string UNINSTALL_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Stops at the first entry whose display name matches Avira.
        /// </summary>
        public static bool HasAviraInstall(out string installDir)
        {
            installDir = null;
            foreach (var entry in InstalledPrograms())
            {
                if (Match(entry.Key) != ConflictingAntivirus.Avira)
                    continue;
                installDir = string.IsNullOrEmpty(entry.Value) ? entry.Key : entry.Value;
                return true;
            }
            return false;
        }

        public static List<ConflictingAntivirus> GetInstalledKnownAvList()
        {
            // The same product can appear under several roots, and Distinct reports it once.
            return InstalledPrograms().Select(i => Match(i.Key)).Where(i => i != ConflictingAntivirus.None).Distinct().ToList();
        }

        public static string GetInstalledKnownAVs()
        {
            // Returns an empty string when nothing is found.
            return string.Join(", ", GetInstalledKnownAvList());
        }

        /// <summary>
        /// Spaces and hyphens are removed, then each enum name is tried as a case-insensitive
        /// prefix. The first member in declaration order that matches wins, so member order
        /// matters.
        /// </summary>
        private static ConflictingAntivirus Match(string displayName)
        {
            string name = displayName.Replace(" ", "").Replace("-", "");
            foreach (ConflictingAntivirus av in Enum.GetValues(typeof(ConflictingAntivirus)))
            {
                if (av != ConflictingAntivirus.None && name.StartsWith(av.ToString(), StringComparison.OrdinalIgnoreCase))
                    return av;
            }
            return ConflictingAntivirus.None;
        }

        private static IEnumerable<KeyValuePair<string, string>> InstalledPrograms()
        {
            // Covers both machine registry views plus the current user. The same program can
            // therefore be listed more than once.
            var roots = new List<Func<RegistryKey>>
            {
                () => RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64),
                () => RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32),
                () => RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default),
            };
            var found = new List<KeyValuePair<string, string>>();
            foreach (var root in roots)
            {
                // A root that fails to open or read is logged and skipped, so the result can be
                // partial rather than empty.
                try
                {
                    using (var baseKey = root())
                    using (var uninstall = baseKey.OpenSubKey(UNINSTALL_KEY))
                    {
                        if (uninstall == null)
                            continue;
                        foreach (var name in uninstall.GetSubKeyNames())
                        {
                            using (var app = uninstall.OpenSubKey(name))
                            {
                                // Subkeys without a string DisplayName are skipped, and
                                // InstallLocation may be null.
                                if (app?.GetValue("DisplayName") is string displayName)
                                    found.Add(new KeyValuePair<string, string>(displayName, app.GetValue("InstallLocation") as string));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception("conflicting-av-check", ex);
                }
            }
            return found;
        }
    }
}
