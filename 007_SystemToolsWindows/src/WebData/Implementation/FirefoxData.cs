/*
 * Finds the Firefox profile folder under the user's Roaming AppData and works on cookies.sqlite,
 * places.sqlite and extensions.json inside it. The folder is searched again on every path access.
 * Cookies and history are read through the base class's SQLite column reader; a cookie is removed
 * by its own generated SQL and dropped from the list only when a row changed. Both extension
 * lookups pass a predicate to HasExtensionInstalled, which scans the addons array of
 * extensions.json.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Utilizr;
using Utilizr.Logging;
using Utilizr.Info;
using Utilizr.Windows;
using Utilizr.FileSystem;
using System.Data.SQLite;

namespace SystemToolsWindows.WebData.Implementation
{
    public class FirefoxData : AbstractWebData
    {
        public override string ProcessName => "firefox";

        public override Browser WebBrowser => Browser.Firefox;

        public override CookieStorage CookieStorage => CookieStorage.SQLite;

        protected override string UserChoiceRegistryValue => "FirefoxURL-308046B0AF4A39CB";

        protected string CookieSQLiteFile => Path.Combine(GetFirefoxUserDataRoamingPath(), "cookies.sqlite");

        protected string HistorySQLiteFile => Path.Combine(GetFirefoxUserDataRoamingPath(), "places.sqlite");

        public FirefoxData(string userSID) : base(userSID) {}

        public override bool IsInstalled()
        {
            // Gives "firefox.exe", looked for in a Mozilla Firefox folder under each Program Files
            // root.
            string processFileName = ProcessName + ".exe";

            if (File.Exists(PathHelper.Combine(KnownFolders.GetProgramFiles(), "Mozilla Firefox", processFileName)))
                return true;

            if (!Platform.Is64BitOS)
                return false;

            return File.Exists(PathHelper.Combine(KnownFolders.GetProgramFilesx86(), "Mozilla Firefox", processFileName));
        }

        string GetFirefoxUserDataRoamingPath()
        {
            string path = GetExplorerShellFolder("AppData");

            path = Path.Combine(path, @"Mozilla\Firefox\Profiles");
            try
            {
                // If the Profiles folder is missing, this throws; the catch logs it and the
                // Profiles folder itself is returned.
                var folders = Directory.GetDirectories(path);

                //First try standard release default path
                var targetPath = folders.Where(p => p.EndsWith("default-release", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (targetPath.IsNotNullOrEmpty())
                {
                    return targetPath;
                }

                //Then try old default path (if version was upgraded over time)
                targetPath = folders.Where(p => p.EndsWith("default", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (targetPath.IsNotNullOrEmpty())
                {
                    return targetPath;
                }

                //Fall back on anything with .default-release in the name
                targetPath = folders.Where(p => Path.GetFileName(p).Contains(".default-release")).FirstOrDefault();
                if (targetPath.IsNotNullOrEmpty())
                {
                    return targetPath;
                }
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e, "Can't find folders");
            }

            // Without a matching profile, callers look for the database files directly in
            // Profiles.
            return path;
        }

        public override void ClearHistory()
        {
            DeleteFilesWithSearchPattern(GetFirefoxUserDataRoamingPath(), "places.sqlite", false);
        }

        public override void ClearCookies()
        {
            DeleteFilesWithSearchPattern(GetFirefoxUserDataRoamingPath(), "cookies.sqlite", false);
        }

        public override string GetOriginalDownloadUrl(string downloadedFile)
        {
            string downloadUrl = String.Empty;
            ExecuteSQLite3(HistorySQLiteFile, connection =>
            {
                using(var command = new SQLiteCommand(connection))
                {
                    command.CommandType = System.Data.CommandType.Text;
                    // moz_annos rows are matched on their content, which holds the file URI built
                    // below; only the first match is read.
                    command.CommandText = @"SELECT url,place_id,lastModified FROM moz_annos JOIN moz_places ON moz_places.id = place_id WHERE content=@p1";
                    var formattedDownloadedFile = "file:///" + downloadedFile.Replace('\\', '/');
                    command.Parameters.Add(new SQLiteParameter("@p1", formattedDownloadedFile));
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            downloadUrl = reader["url"].ToString();
                        }
                    }
                }
            }, false);

            return downloadUrl;
        }

        public override void TryGetHistory()
        {
            // visit_count must stay the last column, because HistoryInfo splits each entry at its
            // last comma.
            var historyEntries = GetColumnEntriesInSQLite3Table(HistorySQLiteFile, "moz_places", new string[]{ "url", "visit_count" });
            History = HistoryInfo.FromSqlString(historyEntries);
        }

        public override void TryGetCookies()
        {
            // Firefox keys cookies by baseDomain; RemoveCookie must use the same three columns.
            var cookieEntries = GetColumnEntriesInSQLite3Table(CookieSQLiteFile, "moz_cookies", new string[]{ "baseDomain", "name", "path", });
            Cookies = CookieInfo.FromSqlString(WebBrowser, CookieSQLiteFile, cookieEntries);
        }

        public override int RemoveCookie(CookieInfo cookie)
        {
            string sql = cookie.GenerateRemoveSql("moz_cookies", "baseDomain", "name", "path");

            // When no row changed, the cookie stays in the collection and 0 is returned.
            int rowsAffected = ExecuteNonQuerySqlite3(CookieSQLiteFile, sql, cookie.SqlParameters());
            if (rowsAffected != 0)
            {
                RemoveCookieFromCollection(cookie);
            }

            return rowsAffected;
        }

        JArray GetAddonsRootFromFile()
        {
            // A missing or malformed extensions.json throws here, and HasExtensionInstalled turns
            // that into null.
            var json = JObject.Parse(File.ReadAllText(PathHelper.Combine(GetFirefoxUserDataRoamingPath(), "extensions.json")));
            // If addons is not an array, null is returned, and FirstOrDefault then throws inside
            // HasExtensionInstalled's try.
            return json["addons"] as JArray;
        }

        public override bool? HasExtensionInstalledByName(string extensionName, out bool? isEnabled)
        {
            // Compares with defaultLocale.name, ignoring case; an add-on without one gives null
            // and never matches.
            return HasExtensionInstalled(p => extensionName.Equals(p["defaultLocale"]?["name"]?.Value<string>(), StringComparison.OrdinalIgnoreCase), out isEnabled);
        }

        public override bool? HasExtensionInstalledByID(string extensionID, out bool? isEnabled)
        {
            // IDs are compared exactly, case included.
            return HasExtensionInstalled(p => extensionID.Equals(p["id"]?.Value<string>(), StringComparison.Ordinal), out isEnabled);
        }

        bool? HasExtensionInstalled(Func<JToken, bool> match, out bool? isEnabled)
        {
            isEnabled = null;
            try
            {
                var addon = GetAddonsRootFromFile().FirstOrDefault(match);
                // false means the file was read but no add-on matched.
                if (addon == null)
                    return false;

                // "active" is false for an add-on that the user disabled or that doesn't fit this version.
                isEnabled = addon["active"]?.Value<bool>();
                return true;
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e, "Can't read extension file!");
            }

            return null;
        }

        public override void InstallExtensionLegit(string extensionID)
        {
            // The extension ID is used as the page slug on addons.mozilla.org.
            Open($"https://addons.mozilla.org/EN/firefox/addon/{extensionID}");
        }
    }
}
