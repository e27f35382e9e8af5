using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utilizr;
using Utilizr.Info;

namespace AviraLib
{
    /// <summary>
    /// Holds the on-demand and on-access exclusion lists and extension selections stored in
    /// FilterConfig. Every list access takes LOCK, and readers get copies they can enumerate
    /// without the lock.
    /// </summary>
    public static class Filter
    {
        private static readonly object LOCK = new object();

        /// <summary>
        /// Extensions scanned under Smart, written without dots and compared ignoring case.
        /// </summary>
        private static readonly string[] SmartExtensions =
        {
            "exe", "dll", "sys", "com", "scr", "pif", "cpl", "ocx", "drv", "bat", "cmd", "ps1", "vbs", "vbe", "js", "jse",
            "wsf", "wsh", "hta", "msi", "msp", "jar", "lnk", "doc", "docm", "xls", "xlsm", "ppt", "pptm", "rtf", "pdf",
            "zip", "rar", "7z", "cab", "iso",
        };

        private static FilterConfig Config => Loadable<FilterConfig>.Instance;

        public static bool AddFileToOnDemandExclusions(string file) => Add(Config.OnDemandFiles, file);
        public static bool AddFolderToOnDemandExclusions(string folder) => Add(Config.OnDemandFolders, folder);
        public static bool RemoveFromOnDemandExclusions(string path, bool isFile) => Remove(isFile ? Config.OnDemandFiles : Config.OnDemandFolders, path);
        /// <summary>
        /// Files come first, then folders. The result is materialised, so later edits do not change
        /// it.
        /// </summary>
        public static IEnumerable<string> GetOnDemandExcludedPaths() => GetOnDemandExcludedFiles().Concat(GetOnDemandExcludedFolders()).ToList();
        public static IEnumerable<string> GetOnDemandExcludedFiles() => Copy(Config.OnDemandFiles);
        public static IEnumerable<string> GetOnDemandExcludedFolders() => Copy(Config.OnDemandFolders);
        public static string[] GetOnDemandFileExtensionsCustom() => Copy(Config.OnDemandExtensions).ToArray();
        /// <summary>
        /// Normalise strips dots and whitespace and drops blanks and duplicates before saving.
        /// </summary>
        public static bool SetOnDemandFileExtensionsCustom(string[] extensions) => Save(() => Config.OnDemandExtensions = Normalise(extensions));
        public static ScanFileExtensionSelection GetOnDemandFileExtensionSelection() => Config.OnDemandSelection;
        public static bool SetOnDemandFileExtensionSelection(ScanFileExtensionSelection selection) => Save(() => Config.OnDemandSelection = selection);

        public static bool AddFileToOnAccessExclusions(string file) => Add(Config.OnAccessFiles, file);
        public static bool AddFolderToOnAccessExclusions(string folder) => Add(Config.OnAccessFolders, folder);
        public static bool AddProcessToOnAccessExclusions(string process) => Add(Config.OnAccessProcesses, process);
        public static bool RemoveFromOnAccessExclusions(string path, bool isFile) => Remove(isFile ? Config.OnAccessFiles : Config.OnAccessFolders, path);
        public static bool RemoveProcessOnAccessExclusions(string process) => Remove(Config.OnAccessProcesses, process);
        /// <summary>
        /// Contains only user-entered paths; implicit exclusions are left out.
        /// </summary>
        public static IEnumerable<string> GetOnAccessExcludedPaths() => GetOnAccessExcludedFiles(false).Concat(GetOnAccessExcludedFolders(false)).ToList();
        public static IEnumerable<string> GetOnAccessExcludedProcesses() => Copy(Config.OnAccessProcesses);
        public static string[] GetOnAccessFileExtensionsCustom() => Copy(Config.OnAccessExtensions).ToArray();
        public static ScanFileExtensionSelection GetOnAccessFileExtensionSelection() => Config.OnAccessSelection;
        public static bool SetOnAccessFileExtensionSelection(ScanFileExtensionSelection selection) => Save(() => Config.OnAccessSelection = selection);

        public static bool SetOnAccessFileExtensionsCustom(string[] extensions, bool refreshScannerSelection) => Save(() => Config.OnAccessExtensions = Normalise(extensions));

        public static IEnumerable<string> GetOnAccessExcludedFiles(bool includeImplicit)
        {
            var files = Copy(Config.OnAccessFiles);
            // Implicit entries are cached files whose size and times still match the recorded
            // values.
            return includeImplicit ? files.Concat(OnAccessCache.WhitelistedFiles).ToList() : files;
        }

        public static IEnumerable<string> GetOnAccessExcludedFolders(bool includeImplicit)
        {
            var folders = Copy(Config.OnAccessFolders);
            // The app directory and the quarantine folder are always excluded implicitly.
            return includeImplicit ? folders.Concat(new[] { AppInfo.AppDirectory, Quarantine.QuarantineDir }).ToList() : folders;
        }

        public static bool IsWhitelistedOnAccessPath(string path, bool includeImplicit)
        {
            return GetOnAccessExcludedFiles(includeImplicit).Any(f => SamePath(f, path))
                || GetOnAccessExcludedFolders(includeImplicit).Any(f => IsUnder(path, f));
        }

        /// <summary>
        /// On-demand scanning has no implicit exclusions, unlike on-access scanning.
        /// </summary>
        internal static bool IsScannedOnDemand(string file)
        {
            return !GetOnDemandExcludedFiles().Any(f => SamePath(f, file))
                && !GetOnDemandExcludedFolders().Any(f => IsUnder(file, f))
                && IsSelected(file, Config.OnDemandSelection, Config.OnDemandExtensions);
        }

        internal static bool IsScannedOnAccess(string file)
        {
            return !IsWhitelistedOnAccessPath(file, true) && IsSelected(file, Config.OnAccessSelection, Config.OnAccessExtensions);
        }

        /// <summary>
        /// True for the folder itself and anything beneath it. The added separator stops C:\Foo
        /// from matching C:\FooBar\a.exe. Relative paths resolve against the current directory.
        /// </summary>
        internal static bool IsUnder(string path, string folder)
        {
            string full = Path.GetFullPath(path);
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase) || SamePath(path, folder);
        }

        /// <summary>
        /// Compares ignoring case and a trailing separator. Path.GetFullPath throws on invalid
        /// paths.
        /// </summary>
        private static bool SamePath(string a, string b)
        {
            return string.Equals(Path.GetFullPath(a).TrimEnd(Path.DirectorySeparatorChar), Path.GetFullPath(b).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsSelected(string file, ScanFileExtensionSelection selection, List<string> custom)
        {
            // A file without an extension yields an empty string, which matches nothing under
            // Smart or a normalised Custom list.
            string extension = Path.GetExtension(file).TrimStart('.');
            switch (selection)
            {
                case ScanFileExtensionSelection.Smart:
                    return SmartExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase);
                case ScanFileExtensionSelection.Custom:
                    // custom is the live config list, so it is read under LOCK.
                    lock (LOCK)
                        return custom.Contains(extension, StringComparer.OrdinalIgnoreCase);
                // All, and any other value, scans every file.
                default:
                    return true;
            }
        }

        private static List<string> Normalise(string[] extensions)
        {
            // Example: [" .exe", "EXE", "", "js"] becomes ["exe", "js"]. A null array gives an
            // empty list.
            return (extensions ?? new string[0]).Select(e => e.Trim().TrimStart('.')).Where(e => e.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        private static List<string> Copy(List<string> list)
        {
            lock (LOCK)
                return list.ToList();
        }

        /// <summary>
        /// A case-insensitive duplicate returns false and nothing is saved. Paths are stored
        /// exactly as given.
        /// </summary>
        private static bool Add(List<string> list, string path)
        {
            lock (LOCK)
            {
                if (list.Contains(path, StringComparer.OrdinalIgnoreCase))
                    return false;
                list.Add(path);
                Loadable<FilterConfig>.SaveInstance();
                return true;
            }
        }

        /// <summary>
        /// Removes every case-insensitive match. Returns false and skips the save when there is
        /// none.
        /// </summary>
        private static bool Remove(List<string> list, string path)
        {
            lock (LOCK)
            {
                if (list.RemoveAll(p => p.Equals(path, StringComparison.OrdinalIgnoreCase)) == 0)
                    return false;
                Loadable<FilterConfig>.SaveInstance();
                return true;
            }
        }

        /// <summary>
        /// Always returns true, so save errors surface as exceptions.
        /// </summary>
        private static bool Save(Action change)
        {
            lock (LOCK)
            {
                change();
                Loadable<FilterConfig>.SaveInstance();
                return true;
            }
        }
    }

    /// <summary>
    /// Stored as AntivirusFilter.json. Both selections default to All, so every extension is
    /// scanned until changed.
    /// </summary>
    public class FilterConfig : Loadable<FilterConfig>
    {
        public List<string> OnDemandFiles { get; set; } = new List<string>();
        public List<string> OnDemandFolders { get; set; } = new List<string>();
        public List<string> OnDemandExtensions { get; set; } = new List<string>();
        public ScanFileExtensionSelection OnDemandSelection { get; set; } = ScanFileExtensionSelection.All;
        public List<string> OnAccessFiles { get; set; } = new List<string>();
        public List<string> OnAccessFolders { get; set; } = new List<string>();
        public List<string> OnAccessProcesses { get; set; } = new List<string>();
        public List<string> OnAccessExtensions { get; set; } = new List<string>();
        public ScanFileExtensionSelection OnAccessSelection { get; set; } = ScanFileExtensionSelection.All;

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
            return Path.Combine(AppInfo.DataDirectory, "AntivirusFilter.json");
        }
    }
}
