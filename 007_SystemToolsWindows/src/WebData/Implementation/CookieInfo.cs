using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using Utilizr.Logging;

namespace SystemToolsWindows.WebData.Implementation
{
    /// <summary>
    /// One cookie of a browser: its host, name and path, and the file that holds it.
    /// </summary>
    [DebuggerDisplay("Host={" + nameof(Host) + "}, " + nameof(Name) + "={" + nameof(Name) + "}")]
    public class CookieInfo
    {
        public Browser Browser { get; }

        /// <summary>
        /// The database or text file the cookie was read from.
        /// </summary>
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

        /// <summary>
        /// Builds the cookies from rows of host, name and path, joined with the separator that
        /// GetColumnEntriesInSQLite3Table puts between columns. The path keeps any separator it holds.
        /// </summary>
        internal static List<CookieInfo> FromSqlString(Browser browser, string dbFile, List<string> entries)
        {
            var cookies = new List<CookieInfo>();
            foreach (var entry in entries)
            {
                var parts = entry.Split(new[] { ResourceStrings.bp() }, 3, StringSplitOptions.None);
                if (parts.Length < 3)
                {
                    Log.Warning(browser.ToString(), "Can't read cookie row {0}", entry);
                    continue;
                }
                cookies.Add(new CookieInfo(browser, dbFile, parts[0], parts[1], parts[2]));
            }

            return cookies;
        }

        /// <summary>
        /// The statement that deletes this cookie from the given table. Its values are parameters,
        /// bound from <see cref="SqlParameters"/>.
        /// </summary>
        public string GenerateRemoveSql(string tableName, string hostColumn, string nameColumn, string pathColumn)
        {
            return $"DELETE FROM {tableName} WHERE {hostColumn}=@host AND {nameColumn}=@name AND {pathColumn}=@path";
        }

        /// <summary>
        /// The values for the statement of <see cref="GenerateRemoveSql"/>.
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
