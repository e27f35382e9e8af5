using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Utilizr.FileSystem;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Windows;

namespace SystemToolsWindows.WebData.Implementation
{
    /// <summary>
    /// Reads and clears Chrome profile data. OperaData reuses all of it and overrides only the
    /// paths, names and install step.
    /// </summary>
    public class ChromeData : AbstractWebData
    {
        public override string ProcessName => "chrome";

        public override Browser WebBrowser => Browser.Chrome;

        public override CookieStorage CookieStorage => CookieStorage.SQLite;

        protected override string UserChoiceRegistryValue => "ChromeHTML";

        protected virtual string ProfilePath => PathHelper.Combine(GetExplorerShellFolder("Local AppData"), "Google", "Chrome", "User Data", "Default");

        protected string CookieSQLiteFile
        {
            get
            {
                string networkFile = PathHelper.Combine(ProfilePath, "Network", "Cookies");
                // The Network sub-folder is preferred. The profile root is used only when no
                // Cookies file exists there.
                return File.Exists(networkFile) ? networkFile : Path.Combine(ProfilePath, "Cookies");
            }
        }

        protected string HistorySQLiteFile => Path.Combine(ProfilePath, "History");

        public ChromeData(string userSID) : base(userSID) {}

        public override bool IsInstalled()
        {
            string processFileName = PathHelper.Combine("Google", "Chrome", "Application", ProcessName + ".exe");

            // Installed for all users, or for this user alone under Local AppData.
            if (File.Exists(Path.Combine(KnownFolders.GetProgramFiles(), processFileName)) ||
                File.Exists(Path.Combine(GetExplorerShellFolder("Local AppData"), processFileName)))
                return true;

            // A 32-bit system has no separate x86 Program Files folder to check.
            if (!Platform.Is64BitOS)
                return false;

            return File.Exists(Path.Combine(KnownFolders.GetProgramFilesx86(), processFileName));
        }

        public override void ClearHistory()
        {
            // History* also matches any other file whose name begins with History.
            DeleteFilesWithSearchPattern(ProfilePath, "History*", false);
        }

        public override void ClearCookies()
        {
            DeleteFilesWithSearchPattern(ProfilePath, "Cookies*", false);
            // Both locations are cleared, because either one may hold the cookie database.
            DeleteFilesWithSearchPattern(Path.Combine(ProfilePath, "Network"), "Cookies*", false);
        }

        public override void TryGetHistory()
        {
            var historyEntries = GetColumnEntriesInSQLite3Table(HistorySQLiteFile, "urls", new string[] { "url", "visit_count" });
            History = HistoryInfo.FromSqlString(historyEntries);
        }

        public override void TryGetCookies()
        {
            // The path is read once so the rows and the stored file name come from the same file,
            // even if the Network file appears in between.
            string cookieFile = CookieSQLiteFile;
            var cookieEntries = GetColumnEntriesInSQLite3Table(cookieFile, "cookies", new string[] { "host_key", "name", "path" });
            Cookies = CookieInfo.FromSqlString(WebBrowser, cookieFile, cookieEntries);
        }

        public override int RemoveCookie(CookieInfo cookie)
        {
            string sql = cookie.GenerateRemoveSql("cookies", "host_key", "name", "path");

            // Rows are matched on host, name and path. The in-memory list changes only when the
            // database lost at least one row.
            int rowsAffected = ExecuteNonQuerySqlite3(CookieSQLiteFile, sql, cookie.SqlParameters());
            if (rowsAffected != 0)
            {
                RemoveCookieFromCollection(cookie);
            }

            return rowsAffected;
        }

        public override string GetOriginalDownloadUrl(string downloadedFile)
        {
            // Stays empty when no download has this target path or the query gives no url.
            string downloadUrl = string.Empty;
            ExecuteSQLite3(HistorySQLiteFile, connection =>
            {
                using (var command = new SQLiteCommand(connection))
                {
                    // A download keeps the chain of urls it went through; the first one is where it
                    // started, the later ones are redirects.
                    command.CommandText = @"
                        SELECT downloads_url_chains.url FROM downloads
                        JOIN downloads_url_chains ON downloads.id = downloads_url_chains.id
                        WHERE downloads.target_path = @p1 COLLATE NOCASE
                        ORDER BY downloads.start_time DESC, downloads_url_chains.chain_index
                        LIMIT 1";
                    // The path is bound as a parameter. COLLATE NOCASE lets it match whatever
                    // letter case was stored.
                    command.Parameters.Add(new SQLiteParameter("@p1", downloadedFile));
                    // A NULL or non-text url becomes an empty string.
                    downloadUrl = command.ExecuteScalar() as string ?? string.Empty;
                }
            });

            return downloadUrl;
        }

        public override bool? HasExtensionInstalledByName(string extensionName, out bool? isEnabled)
        {
            // Extensions with no manifest name never match.
            return HasExtensionInstalled(p => extensionName.Equals(p.Value["manifest"]?["name"]?.Value<string>(), StringComparison.OrdinalIgnoreCase), out isEnabled);
        }

        public override bool? HasExtensionInstalledByID(string extensionID, out bool? isEnabled)
        {
            return HasExtensionInstalled(p => extensionID.Equals(p.Name, StringComparison.Ordinal), out isEnabled);
        }

        /// <summary>
        /// Returns true if found, false if not, and null when the preference files can't be read.
        /// isEnabled is set only when found.
        /// </summary>
        bool? HasExtensionInstalled(Func<JProperty, bool> match, out bool? isEnabled)
        {
            isEnabled = null;
            try
            {
                // Secure Preferences is searched before Preferences, so its entry wins when both
                // list the extension.
                var extension = GetExtensionSettingsFromFiles().FirstOrDefault(match);
                if (extension == null)
                    return false;

                // Older versions mark an enabled extension with state 1; newer ones only list the
                // reasons it is disabled, as a number (0 for none) or a list.
                var state = extension.Value["state"];
                var disableReasons = extension.Value["disable_reasons"];
                // state wins when present. Otherwise disable_reasons of 0 or [] means enabled, and
                // 4 or [4] means disabled.
                if (state != null)
                    isEnabled = state.Value<int>() == 1;
                else if (disableReasons == null)
                    isEnabled = true;
                else
                    isEnabled = disableReasons.Type == JTokenType.Integer ? disableReasons.Value<int>() == 0 : !disableReasons.HasValues;
                return true;
            }
            catch (Exception e)
            {
                // A missing or malformed preference file ends up here and gives null rather than
                // false.
                Log.Exception(LogCat, e, "Can't read extension file!");
            }

            return null;
        }

        IEnumerable<JProperty> GetExtensionSettingsFromFiles()
        {
            string[] extensionFiles = new[]
            {
                "Secure Preferences",
                "Preferences"
            };
            // Absent files, and files without an extensions.settings object, are skipped. A file
            // with malformed JSON throws.
            var settings = extensionFiles
                .Select(p => Path.Combine(ProfilePath, p))
                .Where(File.Exists)
                .Select(p => JObject.Parse(File.ReadAllText(p))["extensions"]?["settings"] as JObject)
                .Where(p => p != null)
                .ToList();

            // Throwing rather than returning nothing lets callers tell an unreadable profile from
            // an extension that isn't installed.
            if (!settings.Any())
                throw new Exception("Can't get extension settings from this browser! Searched for preference files " + string.Join(",", extensionFiles));

            return settings.SelectMany(p => p.Properties());
        }

        public override void InstallExtensionLegit(string extensionID)
        {
            // A backslash would turn the ID into a deeper key path.
            if (string.IsNullOrEmpty(extensionID) || extensionID.Contains('\\'))
                throw new ArgumentException("Not an extension ID", nameof(extensionID));

            string keyPath = @"HKEY_CURRENT_USER\Software\Google\Chrome\Extensions\" + extensionID;
            // The key is opened read-only first, so an existing registration is reported instead
            // of overwritten.
            using (var existingKey = RegistryHelper.GetKeyFromPath(keyPath, _userSID))
            {
                if (existingKey != null)
                    throw new ChromeKeyAlreadyExists(extensionID);
            }

            // Opened writable for the user in _userSID. A null result means the key could not be
            // made.
            using (var key = RegistryHelper.GetKeyFromPath(keyPath, true, _userSID))
            {
                if (key == null)
                    throw new InvalidOperationException("Can't create registry key " + keyPath);

                // Chrome reads update_url from this key to fetch the extension through the Web
                // Store update service.
                key.SetValue("update_url", "https://clients2.google.com/service/update2/crx");
            }
        }
    }
}
