using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SystemToolsWindows.DuplicateFiles;
using Utilizr.Info;
using Xunit;

namespace Security.Tests.SystemTools
{
    public class DuplicateFilesTests
    {
        private readonly string _root;

        /// <summary>
        /// The root is recreated empty so files from an earlier run never join a group.
        /// </summary>
        public DuplicateFilesTests()
        {
            TestEnvironment.Use();
            _root = Path.Combine(AppInfo.DataDirectory, "duplicates");
            if (Directory.Exists(_root))
                Directory.Delete(_root, true);
            Directory.CreateDirectory(_root);
        }

        private string Write(string relativePath, string text, DateTime? modifiedUtc = null)
        {
            string path = Path.Combine(_root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            // The modified time decides which copy counts as the oldest.
            if (modifiedUtc.HasValue)
                File.SetLastWriteTimeUtc(path, modifiedUtc.Value);
            return path;
        }

        private static void Scan(WinFileDuplicatesManagement management, IEnumerable<string> directories, IEnumerable<string> files, IEnumerable<string> blacklistedDirectories, IEnumerable<string> blacklistedFiles)
        {
            using (var done = new ManualResetEventSlim())
            {
                EventHandler completed = (s, e) => done.Set();
                // Subscribes before the scan starts so a quick completion is not missed, and
                // unsubscribes so later scans on the same management do not set a disposed event.
                management.ScanCompleted += completed;
                management.StartScanAsync(directories, files, blacklistedDirectories, blacklistedFiles);
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
                management.ScanCompleted -= completed;
            }
        }

        private static List<FileDuplicateItemDeletedEventArgs> Clean(WinFileDuplicatesManagement management, IEnumerable<IFileDuplicateItem> items)
        {
            var deleted = new List<FileDuplicateItemDeletedEventArgs>();
            using (var done = new ManualResetEventSlim())
            {
                EventHandler<FileDuplicateItemDeletedEventArgs> itemDeleted = (s, e) => deleted.Add(e);
                EventHandler completed = (s, e) => done.Set();
                management.ItemDeleted += itemDeleted;
                management.CleanCompleted += completed;
                management.StartCleanAsync(items);
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
                management.ItemDeleted -= itemDeleted;
                management.CleanCompleted -= completed;
            }
            return deleted;
        }

        [Fact]
        public void EqualFilesAreGroupedAndTheChosenCopyDeleted()
        {
            var original = Write("a/photo.jpg", "same content", new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            var copy = Write("a/b/photo (1).jpg", "same content", new DateTime(2021, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            // "same_content" is 12 bytes like "same content" but differs, so equal size alone must
            // not group it.
            Write("a/sameSize.jpg", "same_content");
            Write("a/other.txt", "something else");
            var management = new WinFileDuplicatesManagement(true, 2);
            var scanned = new List<string>();
            var found = new List<string>();
            management.ItemScanned += (s, e) => { lock (scanned) scanned.Add(e.Item.FilePath); };
            management.ItemFound += (s, e) => found.Add(e.Item.FilePath);

            Scan(management, new[] { Path.Combine(_root, "a") }, Enumerable.Empty<string>(), Enumerable.Empty<string>(), Enumerable.Empty<string>());

            // All four files are scanned, yet only the two equal ones form a group.
            Assert.Equal(4, scanned.Count);
            var group = (WinFileDuplicateGroup)management.DuplicateGroups.Single();
            Assert.Equal(new[] { copy, original }, group.AllItems.Select(p => p.FilePath));
            Assert.Equal(new[] { copy, original }, found);
            Assert.Equal(2, management.TotalFoundCount);
            // 24 bytes is two copies of the 12-byte "same content".
            Assert.Equal(24, management.TotalFoundByteCount);

            // Keeping the oldest modified copy chooses the other one.
            group.SelectAllForDelete(group.OldestModifiedItem);
            var chosen = group.AllItems.Where(p => p.IsDeletePending).ToList();
            Assert.Equal(new[] { copy }, chosen.Select(p => p.FilePath));
            Assert.False(chosen[0].WarnAllCopiesPendingDelete);
            var deleted = Clean(management, chosen);

            Assert.False(File.Exists(copy));
            Assert.True(File.Exists(original));
            Assert.Equal(1, deleted.Single().Total);
            // The one deleted copy frees its 12 bytes.
            Assert.Equal(12, deleted.Single().TotalBytes);
        }

        [Fact]
        public void BlacklistsSubFoldersEmptyFilesAndFailedDeletesAreHonoured()
        {
            var top = Write("top.txt", "content");
            var extra = Write("elsewhere/extra.txt", "content");
            Write("sub/nested.txt", "content");
            Write("excluded/inside.txt", "content");
            var excludedFile = Write("excludedFile.txt", "content");
            // The two empty files are equal but must not form a group.
            Write("empty1.txt", "");
            Write("empty2.txt", "");
            var management = new WinFileDuplicatesManagement(false, 1);

            // The excluded folder is left out even when it is given as a folder to search.
            Scan(management, new[] { _root, Path.Combine(_root, "excluded") }, new[] { extra, top }, new[] { Path.Combine(_root, "excluded") + "/" }, new[] { excludedFile });

            var group = (WinFileDuplicateGroup)management.DuplicateGroups.Single();
            Assert.Equal(new[] { extra, top }, group.AllItems.Select(p => p.FilePath));

            // Choosing every copy warns; a file already gone counts as failed, and the clean goes on.
            group.SelectAllForDelete(null);
            Assert.True(group.AllItems.All(p => p.WarnAllCopiesPendingDelete));
            // Deleting extra.txt first makes its clean fail.
            File.Delete(extra);
            var deleted = Clean(management, group.AllItems);
            // The counts are running totals: extra.txt fails first (0 deleted, 1 failed), then
            // top.txt is deleted (1 deleted, still 1 failed).
            Assert.Equal(new[] { 0L, 1L }, deleted.Select(p => p.Total));
            Assert.Equal(new[] { 1L, 1L }, deleted.Select(p => p.TotalFailed));
            Assert.False(File.Exists(top));

            group.UnselectAll();
            Assert.DoesNotContain(group.AllItems, p => p.IsDeletePending);
        }
    }
}
