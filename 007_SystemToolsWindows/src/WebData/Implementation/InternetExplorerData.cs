using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utilizr.FileSystem;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Windows;

namespace SystemToolsWindows.WebData.Implementation
{
    /// <summary>
    /// Internet Explorer data lives in Explorer shell folders. History is not read, and extensions
    /// are reported as unknown.
    /// </summary>
    public class InternetExplorerData : AbstractWebData
    {
        public override string ProcessName => "iexplore";

        public override Browser WebBrowser => Browser.InternetExplorer;

        public override CookieStorage CookieStorage => CookieStorage.TextFiles;

        protected override string UserChoiceRegistryValue => "IE.HTTP";

        protected string CookiesPath => GetExplorerShellFolder("Cookies");

        protected string HistoryPath => GetExplorerShellFolder("History");

        public InternetExplorerData(string userSID) : base(userSID) {}

        public override bool IsInstalled()
        {
            string processFileName = Path.Combine("Internet Explorer", ProcessName + ".exe");

            if (File.Exists(Path.Combine(KnownFolders.GetProgramFiles(), processFileName)))
                return true;

            if (!Platform.Is64BitOS)
                return false;

            return File.Exists(Path.Combine(KnownFolders.GetProgramFilesx86(), processFileName));
        }

        public override void ClearHistory()
        {
            RecurseDeleteContents(HistoryPath);
        }

        public override void ClearCookies()
        {
            RecurseDeleteContents(CookiesPath);
        }

        public override void TryGetHistory()
        {
            Log.Info(LogCat, "History is kept in a database of Windows, which is not read");
        }

        public override void TryGetCookies()
        {
            var cookies = new List<CookieInfo>();
            // Protected mode keeps its cookies in a sub-folder (Low).
            foreach (var file in GetFilesWithSearchPattern(CookiesPath, "*.txt", true))
            {
                try
                {
                    // Records without a host line are dropped. A file that can't be read is
                    // logged, and the remaining files are still read.
                    cookies.AddRange(ReadCookieRecords(file).Select(p => ToCookieInfo(file, p)).Where(p => p != null));
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex, "Can't read cookie file {0}", file);
                }
            }
            Cookies = cookies;
        }

        public override int RemoveCookie(CookieInfo cookie)
        {
            try
            {
                var records = ReadCookieRecords(cookie.StorageFile);
                // A record goes only when host, name and path all match. Duplicate records are
                // removed together, so removed can exceed 1.
                var kept = records.Where(p => !IsRecordOf(cookie, ToCookieInfo(cookie.StorageFile, p))).ToList();
                int removed = records.Count - kept.Count;
                // Nothing matched, so the file is left untouched.
                if (removed == 0)
                    return 0;

                // The file holds the site's other cookies too, so it is written back without this one.
                if (kept.Any())
                    File.WriteAllText(cookie.StorageFile, string.Join("\n", kept.SelectMany(p => p)) + "\n");
                else
                    File.Delete(cookie.StorageFile);

                // The cookie leaves the list only after the file has changed.
                RemoveCookieFromCollection(cookie);
                return removed;
            }
            catch (Exception ex)
            {
                // A read or write failure returns 0, the same as no match.
                Log.Exception(LogCat, ex, ResourceStrings.b());
            }
            return 0;
        }

        /// <summary>
        /// A record ends at a line holding only "*". Lines after the last "*" form no record and
        /// are dropped.
        /// </summary>
        static List<string[]> ReadCookieRecords(string file)
        {
            var records = new List<string[]>();
            var record = new List<string>();
            foreach (var line in File.ReadAllLines(file))
            {
                record.Add(line);
                // The "*" stays in the record, so records written back keep their terminators.
                if (line == "*")
                {
                    records.Add(record.ToArray());
                    record.Clear();
                }
            }
            return records;
        }

        CookieInfo ToCookieInfo(string file, string[] record)
        {
            // A record without a third line can't be matched, so RemoveCookie always keeps it.
            if (record.Length < 3)
                return null;

            // The third line is the host followed by the path, e.g. "example.com/shop/".
            string hostAndPath = record[2];
            int slash = hostAndPath.IndexOf('/');
            // For example, "example.com/shop/" gives "example.com" and "/shop/", while
            // "example.com" alone gives the path "/".
            string host = slash < 0 ? hostAndPath : hostAndPath.Substring(0, slash);
            string path = slash < 0 ? "/" : hostAndPath.Substring(slash);
            // The first line of a record is the cookie name.
            return new CookieInfo(WebBrowser, file, host, record[0], path);
        }

        static bool IsRecordOf(CookieInfo cookie, CookieInfo record)
        {
            return record != null && record.Host == cookie.Host && record.Name == cookie.Name && record.Path == cookie.Path;
        }

        public override bool? HasExtensionInstalledByName(string extensionName, out bool? isEnabled)
        {
            // null means extensions can't be checked for this browser, not that none is installed.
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
            throw new NotSupportedException("Internet Explorer add-ons are installed by their own setup programs");
        }

        public override string GetOriginalDownloadUrl(string downloadedFile)
        {
            return string.Empty;
        }
    }
}
