/*
 * Finds the Edge data folder under the user's Local AppData shell folder and works on three files
 * in its DefaultWrapper subfolder: the Cookies and History SQLite databases and the Preferences
 * JSON. Cookie and history listings come from the base class's column reader and are parsed into
 * CookieInfo and HistoryInfo lists. A cookie is removed by running SQL that the CookieInfo
 * generates, and it is dropped from the in-memory list only when a row changed. Extension checks
 * parse profile.content_settings from Preferences. They return true or false when the file could
 * be read, and null when reading or parsing throws. Every path is rebuilt on each call from
 * GetEdgeUserDataLocalPath.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Utilizr;
using Utilizr.FileSystem;
using Utilizr.Logging;
using Utilizr.Info;
using Utilizr.Windows;

namespace SystemToolsWindows.WebData.Implementation
{
    public class EdgeData : AbstractWebData
    {
        public override string ProcessName => "msedge";

        public override Browser WebBrowser => Browser.Edge;

        public override CookieStorage CookieStorage => CookieStorage.SQLite;

        protected override string UserChoiceRegistryValue => "AppXq0fevzme2pys62n3e0fbqa7peapykr8v";

        /// <summary>
        /// The path is recomputed on every access, so a change to the shell folder shows up on the
        /// next read.
        /// </summary>
        protected string CookieSQLiteFile => PathHelper.Combine(GetEdgeUserDataLocalPath(), "DefaultWrapper",  "Cookies");

        protected string HistorySQLiteFile => PathHelper.Combine(GetEdgeUserDataLocalPath(), "DefaultWrapper", "History");

        public EdgeData(string userSID) : base(userSID) {}

        private string GetEdgeUserDataLocalPath()
        {
            // Combines the user's Local AppData shell folder, taken from the base class, with the
            // package folder; the trailing backslash is part of the result.
            return Path.Combine(GetExplorerShellFolder("Local AppData"), @"Packages\Microsoft.MicrosoftEdge_8wekyb3d8bbwe\");
        }

        public override void ClearCookies()
        {
            // The pattern has no wildcard, unlike the one in ClearHistory, so it aims at the
            // Cookies file by name rather than at every file whose name contains it.
            DeleteFilesWithSearchPattern(Path.Combine(GetEdgeUserDataLocalPath(), "DefaultWrapper"), "cookies", false);
        }

        public override void ClearHistory()
        {
            // Used as a file search pattern, *History* catches every DefaultWrapper file whose
            // name contains History, e.g. both History and History-journal.
            DeleteFilesWithSearchPattern(Path.Combine(GetEdgeUserDataLocalPath(), "DefaultWrapper"), "*History*", false);
        }

        public override bool IsInstalled()
        {
            // The executable is looked for under both Program Files roots, not under the package
            // folder that the data paths use.
            string processFileName = Path.Combine(@"Microsoft\Edge\Application", "msedge.exe");

            if (File.Exists(Path.Combine(KnownFolders.GetProgramFiles(), processFileName)))
                return true;

            // A 32-bit OS has no separate x86 Program Files folder, so the search ends after the
            // first check.
            if (!Platform.Is64BitOS)
                return false;

            return File.Exists(Path.Combine(KnownFolders.GetProgramFilesx86(), processFileName));
        }

        public override void TryGetCookies()
        {
            // The same three columns key the removal in RemoveCookie, so the two lists must stay
            // in step for a listed cookie to be found again.
            var cookieEntries = GetColumnEntriesInSQLite3Table(CookieSQLiteFile, "cookies", new string[]{ "host_key", "name", "path", });
            Cookies = CookieInfo.FromSqlString(WebBrowser, CookieSQLiteFile, cookieEntries);
        }

        public override int RemoveCookie(CookieInfo cookie)
        {
            // The table and column names must match TryGetCookies so that the generated statement
            // targets the row that produced this CookieInfo.
            string sql = cookie.GenerateRemoveSql("cookies", "host_key", "name", "path");

            int rowsAffected = ExecuteNonQuerySqlite3(CookieSQLiteFile, sql, cookie.SqlParameters());
            // When no row was affected, the cookie stays in the collection and 0 is returned.
            if (rowsAffected != 0)
            {
                RemoveCookieFromCollection(cookie);
            }

            return rowsAffected;
        }

        public override void TryGetHistory()
        {
            // HistoryInfo.FromSqlString splits each entry at its last comma, so visit_count must
            // remain the last column.
            var historyEntries = GetColumnEntriesInSQLite3Table(HistorySQLiteFile, "urls", new string[] { "url", "visit_count" });
            History = HistoryInfo.FromSqlString(historyEntries);
        }

        public override string GetOriginalDownloadUrl(string downloadedFile)
        {
            // The empty string is what callers get when no download row matches.
            string downloadUrl = string.Empty;
            ExecuteSQLite3(HistorySQLiteFile, connection =>
            {
                using (var command = new SQLiteCommand(connection))
                {
                    command.CommandType = System.Data.CommandType.Text;
                    // The downloaded file is matched against target_path, and only the first matching
                    // row's url is used; with no match the empty string is returned.
                    command.CommandText = @"
                        SELECT downloads_url_chains.url,visit_count,start_time,end_time,* from downloads
                        LEFT JOIN downloads_url_chains ON downloads.id = downloads_url_chains.id
                        LEFT JOIN urls ON downloads_url_chains.url = urls.id
                        WHERE target_path=@p1";
                    // The path is bound as a parameter, so it must equal the stored target_path
                    // exactly, with no escaping or reformatting.
                    command.Parameters.Add(new SQLiteParameter("@p1", downloadedFile));
                    using (var reader = command.ExecuteReader())
                    {
                        // Only the first row is read, even if several downloads share the target
                        // path.
                        if (reader.Read())
                        {
                            downloadUrl = reader["url"].ToString();
                        }
                    }
                }
            }, true);

            return downloadUrl;
        }

        public override bool? HasExtensionInstalledByName(string extensionName, out bool? isEnabled)
        {
            // isEnabled stays null unless a manifest entry is found and read.
            isEnabled = null;

            //This is not the most efficient way of doing such things, but it is by far the most reliable to parse actual source JSON instead of 
            //some raw text sql file - this keeps backwards compatibility with all versions of Edge browsers
            try
            {
                // A missing or unreadable Preferences file throws here and ends in the outer
                // catch, so the method returns null.
                var settingsList = GetSettingsRootFromJsonFile().Children();

                foreach (var setting in settingsList)
                {
                    // Looks inside each content setting for a property named Preferences, then
                    // inside that for one named extensions.
                    var firstEntryFound = setting.Values()
                        .FirstOrDefault(p => "Preferences".Equals((p as JProperty)?.Name, StringComparison.OrdinalIgnoreCase));

                    var extensionBlock = firstEntryFound?.Values()
                        .FirstOrDefault(p => "extensions".Equals((p as JProperty)?.Name, StringComparison.OrdinalIgnoreCase));

                    if (extensionBlock != null)
                    {
                        // The first value of the extensions block is taken as the name. If that
                        // value is missing, the Equals call throws and the outer catch makes the
                        // result null.
                        var actualExtensionName = extensionBlock.Values()?.First()?.Value<string>();
                        if (actualExtensionName.Equals(extensionName, StringComparison.OrdinalIgnoreCase))
                        {
                            try
                            {
                                var manifestV2EntryFound = setting.Values()
                                    .FirstOrDefault(p => "manifest".Equals((p as JProperty)?.Name, StringComparison.OrdinalIgnoreCase));

                                if (manifestV2EntryFound != null)
                                {
                                    // If the value isn't an integer, this throws and the inner
                                    // catch logs it; the method still returns true, with isEnabled
                                    // left null.
                                    var manifestVersion = manifestV2EntryFound.Values()?.First()?.Value<int>();

                                    //Edge marks disabled extensions as mv2 sometimes
                                    isEnabled = manifestVersion != 0 && manifestVersion != 2;
                                    // A manifest version of 2 is reported as not installed
                                    // (false), with isEnabled false. A version that reads as null
                                    // gives isEnabled true, because both lifted comparisons are
                                    // true.
                                    if (manifestVersion == 2)
                                    {
                                        return false;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Exception(LogCat, e, "Error determining manifest version for {0}", extensionName);
                            }

                            // Reached when the name matched and the manifest entry is absent, is
                            // not 2, or could not be read.
                            return true;
                        }
                    }
                }

                //Can only determine "not installed" for sure by looking at settings as we can't guarantee we found the right "extensions" block
                return false;
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e, "Can't read extension file!");
            }

            return null;
        }

        public override bool? HasExtensionInstalledByID(string extensionID, out bool? isEnabled)
        {
            isEnabled = null;

            //This is not the most efficient way of doing such things, but it is by far the most reliable to parse actual source JSON instead of 
            //some raw text sql file - this keeps backwards compatibility with all versions of Edge browsers
            try
            {
                var settingsList = GetSettingsRootFromJsonFile().Children();

                foreach (var setting in settingsList)
                {
                    // Children that aren't properties give a null key; Equals(null) is false, so
                    // they are skipped.
                    string key = (setting as JProperty)?.Name;

                    // Here the extension ID is the content setting's own property name, matched
                    // without regard to case.
                    if (extensionID.Equals(key, StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {

                            var manifestV2EntryFound = setting.Values()
                                .FirstOrDefault(p => "manifest".Equals((p as JProperty)?.Name, StringComparison.OrdinalIgnoreCase));

                            if (manifestV2EntryFound != null)
                            {
                                // The version sits two levels deeper here than in the by-name
                                // check. A missing level throws and is logged by the inner catch,
                                // after which the method returns true.
                                var manifestVersion = manifestV2EntryFound.Values().First().Values().First().Value<int>();

                                //Edge marks disabled extensions as mv2
                                isEnabled = manifestVersion != 2;
                                if (manifestVersion == 2)
                                {
                                    return false;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Exception(LogCat, e, "Error determining manifest version for {0}", extensionID);
                        }

                        return true;
                    }
                }

                //Can only determine "not installed" for sure by looking at settings as we can't guarantee we found the right "extensions" block
                return false;
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e, "Can't read extension file!");
            }

            return null;
        }

        JObject GetSettingsRootFromJsonFile()
        {
            // Only one file name is tried; the loop and the message below use the same array.
            string[] extensionFiles = new[]
            {
                "Preferences"
            };
            foreach (var fileName in extensionFiles)
            {
                var json = JObject.Parse(File.ReadAllText(PathHelper.Combine(GetEdgeUserDataLocalPath(), "DefaultWrapper", fileName)));
                // If profile is absent, indexing null throws before the loop can finish. If
                // content_settings is missing or isn't an object, root is null and the final
                // exception is thrown. Both kinds of exception are caught by the callers.
                var root = json["profile"]["content_settings"] as JObject;
                if (root != null)
                {
                    return root;
                }
            }

            throw new Exception("Can't get setting root from this browser! Searched for preference files " + string.Join(",", extensionFiles));
        }

        public override void InstallExtensionLegit(string extensionID)
        {
            //Thanks: https://docs.microsoft.com/en-gb/microsoft-edge/extensions/guides/installing-extensions
            Open($"ms-windows-store://pdp?hl=en-gb&gl=gb&productid={extensionID}");
        }
    }
}
