using System;
using System.IO;
using Utilizr.FileSystem;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Windows;

namespace SystemToolsWindows.WebData.Implementation
{
    /// <summary>
    /// Safari for Windows data can be deleted but not read. The cookie and history lists are never
    /// filled here, and RemoveCookie always returns 0.
    /// </summary>
    public class SafariData : AbstractWebData
    {
        /// <summary>
        /// This also forms the executable name Safari.exe that IsInstalled looks for.
        /// </summary>
        public override string ProcessName => "Safari";

        public override Browser WebBrowser => Browser.Safari;

        public override CookieStorage CookieStorage => CookieStorage.BinaryCookies;

        protected override string UserChoiceRegistryValue => "SafariURL";

        protected string SafariDataPath => PathHelper.Combine(GetExplorerShellFolder("AppData"), "Apple Computer", "Safari");

        public SafariData(string userSID) : base(userSID) {}

        public override bool IsInstalled()
        {
            string processFileName = Path.Combine("Safari", ProcessName + ".exe");

            if (File.Exists(Path.Combine(KnownFolders.GetProgramFiles(), processFileName)))
                return true;

            if (!Platform.Is64BitOS)
                return false;

            return File.Exists(Path.Combine(KnownFolders.GetProgramFilesx86(), processFileName));
        }

        public override void ClearHistory()
        {
            // Only plist files whose names begin with History are deleted.
            DeleteFilesWithSearchPattern(SafariDataPath, "History*.plist", false);
        }

        public override void ClearCookies()
        {
            // Every file matching * in the Cookies folder is deleted.
            DeleteFilesWithSearchPattern(Path.Combine(SafariDataPath, "Cookies"), "*", false);
        }

        public override void TryGetHistory()
        {
            Log.Info(LogCat, "History is kept in a property list, which is not read");
        }

        public override void TryGetCookies()
        {
            Log.Info(LogCat, "Cookies are kept in a binary cookie file, which is not read");
        }

        public override int RemoveCookie(CookieInfo cookie)
        {
            // No cookies are ever listed, so there is nothing to remove.
            return 0;
        }

        public override bool? HasExtensionInstalledByName(string extensionName, out bool? isEnabled)
        {
            // null means unknown, not that the extension is missing.
            isEnabled = null;
            return null;
        }

        public override bool? HasExtensionInstalledByID(string extensionID, out bool? isEnabled)
        {
            isEnabled = null;
            return null;
        }

        public override void InstallExtensionLegit(string extensionID)
        {
            throw new NotSupportedException("Safari for Windows takes no extensions");
        }

        public override string GetOriginalDownloadUrl(string downloadedFile)
        {
            return string.Empty;
        }
    }
}
