using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utilizr;
using Utilizr.Conversion;
using Utilizr.Info;

namespace AviraLib
{
    /// <summary>
    /// Whitelist keyed by full path. An entry only counts while the file's length, creation time
    /// and write time equal the recorded values. Stored as OnAccessCache.json.
    /// </summary>
    public static class OnAccessCache
    {
        private static readonly object LOCK = new object();

        private static Dictionary<string, SysCacheItem> Items => Loadable<OnAccessCacheItems>.Instance.Items;

        public static bool IsWhitelisted(string path)
        {
            lock (LOCK)
            {
                // Keys are matched ignoring case. A changed or deleted file is not whitelisted
                // even though its entry remains.
                string key = Items.Keys.FirstOrDefault(k => k.Equals(Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase));
                return key != null && File.Exists(path) && Equals(Items[key], Read(path));
            }
        }

        internal static IEnumerable<string> WhitelistedFiles
        {
            get
            {
                // Stale entries stay stored and are only filtered out here. IsWhitelisted takes
                // LOCK again, which is re-entrant.
                lock (LOCK)
                    return Items.Keys.Where(IsWhitelisted).ToList();
            }
        }

        internal static void Whitelist(string path)
        {
            lock (LOCK)
            {
                string full = Path.GetFullPath(path);
                // Removes keys differing only in case, so a path keeps a single entry.
                foreach (var key in Items.Keys.Where(k => k.Equals(full, StringComparison.OrdinalIgnoreCase)).ToList())
                    Items.Remove(key);
                // FileInfo.Length throws for a missing file, so the path must exist when it is
                // whitelisted.
                Items[full] = Read(path);
                Loadable<OnAccessCacheItems>.SaveInstance();
            }
        }

        private static SysCacheItem Read(string path)
        {
            var info = new FileInfo(path);
            return new SysCacheItem { MTime = info.LastWriteTimeUtc.ToUnixTimestamp(), CTime = info.CreationTimeUtc.ToUnixTimestamp(), Length = info.Length };
        }
    }

    public class OnAccessCacheItems : Loadable<OnAccessCacheItems>
    {
        public Dictionary<string, SysCacheItem> Items { get; set; } = new Dictionary<string, SysCacheItem>();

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
            return Path.Combine(AppInfo.DataDirectory, "OnAccessCache.json");
        }
    }
}
