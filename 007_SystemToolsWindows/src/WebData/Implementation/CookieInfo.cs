using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using Utilizr.Logging;

namespace SystemToolsWindows.WebData.Implementation
{
    /// <summary>
    /// One cookie, identified by host, name and path, plus the browser and file it was read from.
    /// </summary>
    [DebuggerDisplay("Host={" + nameof(Host) + "}, " + nameof(Name) + "={" + nameof(Name) + "}")]
    public class CookieInfo
    {
        public Browser Browser { get; }

        public string StorageFile { get; }

        public string Host { get; }

        public string Name { get; }

        public string Path { get; }

        public CookieInfo(Browser browser, string storageFile, string host, string name, string path)
        {
            Browser = browser;
            StorageFile = storageFile;
            Host = host;
            Name = name;
            Path = path;
        }

        internal static List<CookieInfo> FromSqlString(Browser browser, string dbFile, List<string> entries)
        {
            var cookies = new List<CookieInfo>();
            foreach (var entry in entries)
            {
                // The split stops at three parts, so a path that contains the separator stays
                // whole in the third part.
                var parts = entry.Split(new[] { ResourceStrings.bp() }, 3, StringSplitOptions.None);
                // Rows with fewer than three fields are logged and skipped; they don't stop the
                // read.
                if (parts.Length < 3)
                {
                    Log.Warning(browser.ToString(), "Can't read cookie row {0}", entry);
                    continue;
                }
                cookies.Add(new CookieInfo(browser, dbFile, parts[0], parts[1], parts[2]));
            }

            return cookies;
        }

        public string GenerateRemoveSql(string tableName, string hostColumn, string nameColumn, string pathColumn)
        {
            // Table and column names go in as text. The cookie's own values are bound through
            // SqlParameters.
            return $"DELETE FROM {tableName} WHERE {hostColumn}=@host AND {nameColumn}=@name AND {pathColumn}=@path";
        }

        /// <summary>
        /// These names match the placeholders that GenerateRemoveSql writes.
        /// </summary>
        public SQLiteParameter[] SqlParameters()
        {
            return new[]
            {
                new SQLiteParameter("@host", Host),
                new SQLiteParameter("@name", Name),
                new SQLiteParameter("@path", Path),
            };
        }
    }
}
