using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Utilizr.Async;
using Utilizr.Logging;

namespace SystemToolsWindows.DuplicateFiles
{
    /// <summary>
    /// Finds files with identical content by comparing sizes and then SHA-256 hashes, and deletes
    /// chosen copies. Work runs on background threads, and every event is raised from them.
    /// </summary>
    public class WinFileDuplicatesManagement
    {
        #region Fields

        private readonly bool _searchSubFolders;
        private readonly int _threadCount;
        private List<IFileDuplicateGroup> _duplicateGroups = new List<IFileDuplicateGroup>();
        private long _totalFoundCount;
        private long _totalFoundByteCount;

        #endregion

        #region Events

        public event EventHandler<FileDuplicateItemScannedEventArgs> ItemScanned;
        public event EventHandler<FileDuplicateItemFoundEventArgs> ItemFound;
        public event EventHandler<FileDuplicateItemDeletedEventArgs> ItemDeleted;
        public event EventHandler ScanCompleted;
        public event EventHandler CleanCompleted;

        #endregion

        #region Properties

        public static string LogCat => "DuplicateFiles";

        public bool StopWork { get; set; }

        /// <summary>
        /// Only folders that exist on this machine, with no repeats.
        /// </summary>
        public IList<string> DefaultSearchDirectories => GetExistingFolders(
            Environment.SpecialFolder.MyDocuments,
            Environment.SpecialFolder.MyPictures,
            Environment.SpecialFolder.MyMusic,
            Environment.SpecialFolder.MyVideos,
            Environment.SpecialFolder.DesktopDirectory);

        public IList<string> DefaultBlacklistedFolders => GetExistingFolders(
            Environment.SpecialFolder.Windows,
            Environment.SpecialFolder.ProgramFiles,
            Environment.SpecialFolder.ProgramFilesX86,
            Environment.SpecialFolder.CommonApplicationData,
            Environment.SpecialFolder.ApplicationData,
            Environment.SpecialFolder.LocalApplicationData);

        /// <summary>
        /// Interlocked.Read gives a whole 64-bit value even in a 32-bit process while workers
        /// write.
        /// </summary>
        public long TotalFoundCount => Interlocked.Read(ref _totalFoundCount);

        public long TotalFoundByteCount => Interlocked.Read(ref _totalFoundByteCount);

        public IEnumerable<IFileDuplicateGroup> DuplicateGroups => _duplicateGroups;

        #endregion

        #region Constructors

        public WinFileDuplicatesManagement(bool searchSubFolders, int threadCount)
        {
            _searchSubFolders = searchSubFolders;
            // At least one worker, so a zero or negative count still scans.
            _threadCount = Math.Max(1, threadCount);
        }

        #endregion

        #region Methods

        public void StartScanAsync(IEnumerable<string> directories, IEnumerable<string> files, IEnumerable<string> blacklistedDirectories, IEnumerable<string> blacklistedFiles)
        {
            // Reset so that a stop from an earlier run does not end this one at once.
            StopWork = false;
            // Inputs are copied before the background work starts, so later changes by the caller
            // are not seen. Null lists count as empty.
            var scanDirectories = (directories ?? Enumerable.Empty<string>()).ToList();
            var scanFiles = (files ?? Enumerable.Empty<string>()).ToList();
            // Blank exclusions are dropped and the rest made absolute without a trailing
            // separator, which IsInFolders relies on.
            var excludedDirectories = (blacklistedDirectories ?? Enumerable.Empty<string>()).Where(p => !string.IsNullOrEmpty(p)).Select(NormalisePath).ToList();
            var excludedFiles = new HashSet<string>((blacklistedFiles ?? Enumerable.Empty<string>()).Where(p => !string.IsNullOrEmpty(p)).Select(NormalisePath), StringComparer.OrdinalIgnoreCase);

            AsyncHelper.BeginExecute(() => Scan(scanDirectories, scanFiles, excludedDirectories, excludedFiles), ar =>
            {
                try
                {
                    AsyncHelper.EndExecute(ar);
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex, "Duplicate scan failed");
                }
                // Raised after success, a stop or a logged failure, so listeners always get an end
                // signal.
                ScanCompleted?.Invoke(this, EventArgs.Empty);
            });
        }

        public void StartCleanAsync(IEnumerable<IFileDuplicateItem> items)
        {
            StopWork = false;
            // Copied on the caller's thread; a null list throws here rather than in the
            // background.
            var toDelete = items.ToList();

            AsyncHelper.BeginExecute(() => Clean(toDelete), ar =>
            {
                try
                {
                    AsyncHelper.EndExecute(ar);
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex, "Duplicate clean failed");
                }
                CleanCompleted?.Invoke(this, EventArgs.Empty);
            });
        }

        private void Scan(List<string> directories, List<string> files, List<string> excludedDirectories, HashSet<string> excludedFiles)
        {
            // A new list rather than a cleared one, so a caller still enumerating the previous
            // result is not disturbed.
            _duplicateGroups = new List<IFileDuplicateGroup>();
            Interlocked.Exchange(ref _totalFoundCount, 0);
            Interlocked.Exchange(ref _totalFoundByteCount, 0);

            // Keyed by full path, ignoring case, so a file reached both directly and through a
            // folder is added once.
            var candidates = new Dictionary<string, WinFileDuplicateItem>(StringComparer.OrdinalIgnoreCase);
            void addCandidate(FileInfo file)
            {
                // Empty files are all alike, and links only point at another file.
                if (file.Length == 0 || (file.Attributes & (FileAttributes.ReparsePoint | FileAttributes.System)) != 0)
                    return;
                if (excludedFiles.Contains(file.FullName) || IsInFolders(file.FullName, excludedDirectories))
                    return;
                if (!candidates.ContainsKey(file.FullName))
                    candidates.Add(file.FullName, new WinFileDuplicateItem(file));
            }

            // Listed files that no longer exist are skipped without a log.
            foreach (var file in files.Where(File.Exists))
                addCandidate(new FileInfo(file));
            foreach (var directory in directories)
                CollectFiles(directory, excludedDirectories, addCandidate);

            // After a stop no groups are built and ScanCompleted follows with an empty result.
            if (StopWork)
                return;

            // Only files of the same size can have the same content, so only those are read.
            var bySize = candidates.Values.GroupBy(p => p.Size).ToList();
            // Files of a unique size are reported as scanned without being read.
            foreach (var unique in bySize.Where(p => p.Count() == 1).SelectMany(p => p))
                OnItemScanned(unique);

            // All workers share one queue, and each file is taken by exactly one of them.
            var queue = new ConcurrentQueue<WinFileDuplicateItem>(bySize.Where(p => p.Count() > 1).SelectMany(p => p));
            var hashes = new ConcurrentDictionary<WinFileDuplicateItem, string>();
            var workers = Enumerable.Range(0, _threadCount).Select(_ => AsyncHelper.BeginExecute(() =>
            {
                while (!StopWork && queue.TryDequeue(out var item))
                {
                    try
                    {
                        // An unreadable file gets no hash, so it joins no group, but it is still
                        // reported as scanned.
                        hashes[item] = HashContent(item.FilePath);
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(LogCat, ex, "Can't read {0}", item.FilePath);
                    }
                    OnItemScanned(item);
                }
            })).ToList();
            AsyncHelper.WaitComplete(workers);

            if (StopWork)
                return;

            var groups = hashes
                .GroupBy(p => p.Key.Size + ":" + p.Value)
                .Where(p => p.Count() > 1)
                .Select(p => new WinFileDuplicateGroup(p.Select(q => q.Key)))
                .ToList();
            foreach (var group in groups)
            {
                _duplicateGroups.Add(group);
                foreach (var item in group.AllItems)
                {
                    // Every copy counts, the original included: two copies of 1,000 bytes add 2
                    // files and 2,000 bytes.
                    Interlocked.Increment(ref _totalFoundCount);
                    Interlocked.Add(ref _totalFoundByteCount, item.Size);
                    ItemFound?.Invoke(this, new FileDuplicateItemFoundEventArgs(item));
                }
            }
        }

        private void CollectFiles(string directory, List<string> excludedDirectories, Action<FileInfo> addCandidate)
        {
            // An explicit stack avoids deep recursion on deep trees. The walk is depth-first, and
            // a stop ends it between folders.
            var pending = new Stack<DirectoryInfo>();
            if (Directory.Exists(directory))
                pending.Push(new DirectoryInfo(directory));

            while (pending.Count > 0 && !StopWork)
            {
                var current = pending.Pop();
                // An excluded folder is skipped with everything below it, before its contents are
                // listed.
                if (IsInFolders(current.FullName, excludedDirectories))
                    continue;
                // A folder that can't be listed is logged and skipped; files already taken from it
                // stay, and the walk goes on.
                try
                {
                    foreach (var file in current.EnumerateFiles())
                        addCandidate(file);
                    if (_searchSubFolders)
                    {
                        // Linked folders are not followed, so a loop or a second path to the same
                        // tree is not walked.
                        foreach (var sub in current.EnumerateDirectories().Where(p => (p.Attributes & FileAttributes.ReparsePoint) == 0))
                            pending.Push(sub);
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex, "Can't search {0}", current.FullName);
                }
            }
        }

        private void Clean(List<IFileDuplicateItem> items)
        {
            long total = 0, totalBytes = 0, totalFailed = 0;
            foreach (var item in items)
            {
                // A stop leaves the files already deleted as they are, and no event is raised for
                // the rest.
                if (StopWork)
                    break;
                try
                {
                    // File.Delete does not fail on a missing file, so this check makes a missing
                    // file count as failed rather than deleted.
                    if (!File.Exists(item.FilePath))
                        throw new FileNotFoundException("Already gone", item.FilePath);
                    File.Delete(item.FilePath);
                    total++;
                    totalBytes += item.Size;
                }
                catch (Exception ex)
                {
                    totalFailed++;
                    Log.Exception(LogCat, ex, "Can't delete {0}", item.FilePath);
                }
                // Raised for every processed file, deleted or not, with the running totals.
                ItemDeleted?.Invoke(this, new FileDuplicateItemDeletedEventArgs(item, total, totalBytes, totalFailed));
            }
        }

        private void OnItemScanned(IFileDuplicateItem item)
        {
            ItemScanned?.Invoke(this, new FileDuplicateItemScannedEventArgs(item));
        }

        private static string HashContent(string filePath)
        {
            // Sharing read, write and delete lets a file that is open elsewhere still be hashed.
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(stream));
            }
        }

        private static bool IsInFolders(string path, List<string> folders)
        {
            // Matches the folder itself or a path below it. The added separator keeps C:\Data from
            // matching C:\Database, and a drive root trimmed to "C:" still matches "C:\x".
            return folders.Any(p => path.Equals(p, StringComparison.OrdinalIgnoreCase) ||
                                    path.StartsWith(p + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase));
        }

        private static string NormalisePath(string path)
        {
            // Relative paths resolve against the current directory, and an invalid path throws.
            return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        private static IList<string> GetExistingFolders(params Environment.SpecialFolder[] folders)
        {
            // GetFolderPath gives an empty string for a folder this system does not have.
            return folders
                .Select(Environment.GetFolderPath)
                .Where(p => !string.IsNullOrEmpty(p) && Directory.Exists(p))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        #endregion
    }
}
