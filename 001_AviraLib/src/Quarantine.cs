using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Windows;

namespace AviraLib
{
    /// <summary>
    /// Each item is stored as &lt;Id&gt;.qua (file data) plus &lt;Id&gt;.json (metadata) in
    /// QuarantineDir. Metadata for files whose deletion waits for a restart sits in the pending
    /// subfolder.
    /// </summary>
    public class Quarantine
    {
        private const string LogCat = "quarantine";
        /// <summary>
        /// XOR with a fixed byte is its own inverse, so Xor both encodes on store and decodes on
        /// restore.
        /// </summary>
        internal const byte XorKey = 0xA5;

        public static string QuarantineDir => Path.Combine(AppInfo.DirectoryRootPath, "quarantine");

        public static List<string> QuarantineDirLinks => new List<string> { PendingDir };

        private static string PendingDir => Path.Combine(QuarantineDir, "pending");

        public List<QuarantineItem> GetQuarantimeItems()
        {
            if (!Directory.Exists(QuarantineDir))
                return new List<QuarantineItem>();
            // Only top-level .json files are read, so pending items are not listed. Items whose
            // data file is gone are dropped, and the newest come first.
            return Directory.GetFiles(QuarantineDir, "*.json")
                .Select(f => JsonConvert.DeserializeObject<QuarantineItem>(File.ReadAllText(f)))
                .Where(i => File.Exists(i.StoredPath))
                .OrderByDescending(i => i.QuarantinedUtc)
                .ToList();
        }

        public QuarantineResult MoveFileToQuarantine(string file, string threatName, string threatType, bool encrypt, bool suppressClientGuiRefresh)
        {
            // The copy is written before the original is deleted, so a failed delete still leaves
            // the data in quarantine.
            var item = Store(file, threatName, threatType, encrypt, suppressClientGuiRefresh);
            try
            {
                File.Delete(file);
            }
            catch (IOException ex)
            {
                // A file in use is removed at the next restart; its item waits in the pending
                // folder until then.
                Log.Exception(LogCat, ex, "Deleting {0} at the next restart", file);
                // A null target with the delay-until-reboot flag schedules deletion of the file at
                // the next restart.
                Win32.MoveFileExW(file, null, MoveFileFlags.MOVEFILE_DELAY_UNTIL_REBOOT);
                // Moving the metadata into pending hides the item from GetQuarantimeItems until
                // QuarantineMovedRebootFiles finds the original gone.
                File.Move(item.InfoPath, Path.Combine(Directory.CreateDirectory(PendingDir).FullName, Path.GetFileName(item.InfoPath)));
                return new QuarantineResult(false, item, false) { RebootRequired = true };
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Exception(LogCat, ex);
                // On access denied the stored copy is removed and no item is returned.
                item.Delete();
                return new QuarantineResult(false, null, true);
            }
            return new QuarantineResult(true, item, false);
        }

        public QuarantineItem CopyFileToQuarantine(string file, string threatName, string threatType, bool encrypt)
        {
            return Store(file, threatName, threatType, encrypt, false);
        }

        /// <summary>
        /// Returns true if at least one pending item was moved back. Items whose original file
        /// still exists stay pending.
        /// </summary>
        public bool QuarantineMovedRebootFiles()
        {
            if (!Directory.Exists(PendingDir))
                return false;
            bool moved = false;
            foreach (var info in Directory.GetFiles(PendingDir, "*.json"))
            {
                var item = JsonConvert.DeserializeObject<QuarantineItem>(File.ReadAllText(info));
                if (File.Exists(item.OriginalPath))
                    continue;
                File.Move(info, item.InfoPath);
                moved = true;
            }
            return moved;
        }

        private static QuarantineItem Store(string file, string threatName, string threatType, bool encrypt, bool suppressClientGuiRefresh)
        {
            Directory.CreateDirectory(QuarantineDir);
            // The whole file is read into memory, and FileSize is its unencoded length.
            byte[] bytes = File.ReadAllBytes(file);
            var item = new QuarantineItem
            {
                Id = Guid.NewGuid().ToString("N"),
                OriginalPath = Path.GetFullPath(file),
                ThreatName = threatName,
                ThreatType = threatType,
                FileSize = bytes.Length,
                QuarantinedUtc = DateTime.UtcNow,
                Encrypted = encrypt,
                SuppressClientGuiRefresh = suppressClientGuiRefresh,
            };
            // Data is written before metadata, so a .json file is never written without its .qua
            // beside it.
            File.WriteAllBytes(item.StoredPath, encrypt ? Xor(bytes) : bytes);
            File.WriteAllText(item.InfoPath, JsonConvert.SerializeObject(item));
            return item;
        }

        internal static byte[] Xor(byte[] bytes)
        {
            return bytes.Select(b => (byte)(b ^ XorKey)).ToArray();
        }
    }

    public class QuarantineItem
    {
        public string Id { get; set; }
        public string OriginalPath { get; set; }
        public string ThreatName { get; set; }
        public string ThreatType { get; set; }
        public long FileSize { get; set; }
        public DateTime QuarantinedUtc { get; set; }
        public bool Encrypted { get; set; }
        public bool SuppressClientGuiRefresh { get; set; }

        internal string StoredPath => Path.Combine(Quarantine.QuarantineDir, Id + ".qua");
        internal string InfoPath => Path.Combine(Quarantine.QuarantineDir, Id + ".json");

        public void Delete()
        {
            File.Delete(StoredPath);
            File.Delete(InfoPath);
        }

        public string Restore(string userDesktop)
        {
            string target = OriginalPath;
            if (!Directory.Exists(Path.GetDirectoryName(target)) || File.Exists(target))
                target = Path.Combine(userDesktop, Path.GetFileName(OriginalPath));
            byte[] bytes = File.ReadAllBytes(StoredPath);
            File.WriteAllBytes(target, Encrypted ? Quarantine.Xor(bytes) : bytes);
            OnAccessCache.Whitelist(target);
            // The quarantine copy is deleted only after the restored file has been written.
            Delete();
            return target;
        }
    }

    /// <summary>
    /// Success is true only when the original was deleted at once. RebootRequired comes with an
    /// Item, and AccessDenied comes with a null Item.
    /// </summary>
    public class QuarantineResult
    {
        public bool Success { get; set; }
        public QuarantineItem Item { get; set; }
        public bool AccessDenied { get; set; }
        public bool RebootRequired { get; set; }

        public QuarantineResult()
        {
        }

        public QuarantineResult(bool success, QuarantineItem item, bool accessDenied)
        {
            Success = success;
            Item = item;
            AccessDenied = accessDenied;
        }
    }

    public class MoveQuarantineArgs
    {
        public string File { get; set; }
        public string ThreatName { get; set; }
        public string ThreatType { get; set; }
        public bool SuppressClientGuiRefresh { get; set; }
    }

    public class QuarantineProgressEventArgs : EventArgs
    {
        public QuarantineItem Item { get; set; }
        public QuarantineProgressMode Mode { get; set; }
        public double Progress { get; set; }
        public bool Success { get; set; }

        public QuarantineProgressEventArgs()
        {
        }

        public QuarantineProgressEventArgs(QuarantineItem item, QuarantineProgressMode mode, double progress, bool success)
        {
            Item = item;
            Mode = mode;
            Progress = progress;
            Success = success;
        }
    }
}
