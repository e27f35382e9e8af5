using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Avira.SavapiNET;
using Utilizr.Async;
using Utilizr.Logging;

namespace AviraLib
{
    public enum PELSAREXOnDemandScanMode
    {
        PELSAREX_SCAN_MODE_FAST,
        PELSAREX_SCAN_MODE_DEEP,
        PELSAREX_SCAN_MODE_CUSTOM,
    }

    public class OnDemandScanInfo
    {
        public List<string> Paths { get; set; } = new List<string>();
    }

    public class ScanProgressEventArgs : EventArgs
    {
        public PELSAREXOnDemandScanMode Mode { get; set; }
        public double Progress { get; set; }
        public int FilesScanned { get; set; }
        public int FilesTotal { get; set; }
        public int ItemsFound { get; set; }
        public string CurrentFile { get; set; }
    }

    /// <summary>
    /// Abort and pause state is shared by every scan started from this instance, and Begin clears
    /// both. Disposing the instance aborts any running scan.
    /// </summary>
    public class OnDemandScanner : IDisposable
    {
        private const string LogCat = "on-demand-scanner";

        private readonly Antivirus _antivirus;
        private readonly int _threads;
        /// <summary>
        /// Signalled means running. Workers block on it while paused, and it starts signalled so a
        /// new scanner is not paused.
        /// </summary>
        private readonly ManualResetEvent _resumed = new ManualResetEvent(true);
        private volatile bool _aborted;
        private bool _disposed;

        public List<string> ExcludedDirectories { get; } = new List<string>();

        public event EventHandler<ScanProgressEventArgs> ScannerProgress;
        public event EventHandler<ScanItemFoundArgs> ScannerFoundItem;

        public bool EnableApcScanning { get; set; }

        public bool ScanAborted => _aborted;

        public bool ScanPaused
        {
            // WaitOne(0) tests the event without blocking, and an unsignalled event reads as
            // paused.
            get { return !_resumed.WaitOne(0); }
            set
            {
                if (value)
                    _resumed.Reset();
                else
                    _resumed.Set();
            }
        }

        public OnDemandScanner(Antivirus antivirus, int threads)
        {
            _antivirus = antivirus;
            // A thread count below one still gives one worker, e.g. 0 or -3 becomes 1.
            _threads = Math.Max(1, threads);
        }

        public IAsyncResult BeginFullSystemScan(OnDemandScanInfo scanInfo, AsyncCallback callback)
        {
            // Only fixed drives that are ready are walked. Removable, network and empty drives are
            // left out.
            var roots = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady).Select(d => d.RootDirectory.FullName);
            return Begin(PELSAREXOnDemandScanMode.PELSAREX_SCAN_MODE_DEEP, roots.ToList(), callback);
        }

        public void EndFullSystemScan(IAsyncResult ar) => AsyncHelper.EndExecute(ar);

        public IAsyncResult BeginQuickScan(OnDemandScanInfo scanInfo, AsyncCallback callback)
        {
            // The caller's list is copied so the added process and startup paths do not change
            // scanInfo.Paths. A null scanInfo or null Paths starts from an empty list.
            var paths = new List<string>(scanInfo?.Paths ?? new List<string>());
            foreach (var process in Process.GetProcesses())
            {
                // MainModule throws for processes this process cannot open or that exit meanwhile.
                // Those processes are skipped.
                try
                {
                    paths.Add(process.MainModule.FileName);
                }
                catch (Exception)
                {
                }
            }
            // These folders are walked as directories by Collect. An empty result is dropped
            // there.
            paths.Add(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup));
            paths.Add(Environment.GetFolderPath(Environment.SpecialFolder.Startup));
            return Begin(PELSAREXOnDemandScanMode.PELSAREX_SCAN_MODE_FAST, paths, callback);
        }

        public void EndQuickScan(IAsyncResult ar) => AsyncHelper.EndExecute(ar);

        public IAsyncResult BeginCustomScan(OnDemandScanInfo scanInfo, AsyncCallback callback)
        {
            // Unlike the quick scan, this path reads scanInfo.Paths directly.
            return Begin(PELSAREXOnDemandScanMode.PELSAREX_SCAN_MODE_CUSTOM, scanInfo.Paths, callback);
        }

        public void EndCustomScan(IAsyncResult ar) => AsyncHelper.EndExecute(ar);

        public void AbortScan()
        {
            _aborted = true;
            // Setting the event wakes paused workers so they see the abort instead of waiting
            // forever.
            _resumed.Set();
        }

        private IAsyncResult Begin(PELSAREXOnDemandScanMode mode, List<string> paths, AsyncCallback callback)
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(OnDemandScanner));
            // Both flags are cleared before any work starts, so an earlier abort or pause does not
            // carry into this scan.
            _aborted = false;
            _resumed.Set();
            return AsyncHelper.BeginExecute(() => Scan(mode, paths), callback);
        }

        private void Scan(PELSAREXOnDemandScanMode mode, List<string> paths)
        {
            // The whole file list is collected before any worker starts, so FilesTotal is fixed
            // for progress. Case-insensitive Distinct scans a file reached by two spellings only
            // once.
            var files = Collect(paths).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            var queue = new ConcurrentQueue<string>(files);
            int scanned = 0, found = 0;
            Log.Info(LogCat, "{0}: {1} files", mode, files.Count);

            var workers = Enumerable.Range(0, _threads).Select(_ => AsyncHelper.BeginExecute(() =>
            {
                // Abort is checked before each dequeue, so each worker stops taking files once
                // abort is set.
                while (!_aborted && queue.TryDequeue(out var file))
                {
                    // The pause wait comes after a file is taken, so a paused worker holds one
                    // file. Abort is checked again because AbortScan wakes the wait.
                    _resumed.WaitOne();
                    if (_aborted)
                        break;
                    try
                    {
                        var result = _antivirus.ScanFile(file, EnableApcScanning);
                        // Any answer other than Clean counts as a found item.
                        if (result.ScanAnswer != ScanStatus.Clean)
                        {
                            Interlocked.Increment(ref found);
                            ScannerFoundItem?.Invoke(this, Antivirus.ToFoundArgs(result));
                        }
                    }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                    {
                        Log.Info(LogCat, "Cannot scan {0}: {1}", file, ex.Message);
                    }
                    // Files that could not be read still count as scanned, so Progress reaches 1.0
                    // when the queue empties. For example, 3 done of 12 gives 0.25.
                    int done = Interlocked.Increment(ref scanned);
                    // Raised on worker threads, possibly at the same time from several, so
                    // handlers must tolerate concurrent calls.
                    ScannerProgress?.Invoke(this, new ScanProgressEventArgs
                    {
                        Mode = mode, Progress = (double)done / files.Count, FilesScanned = done, FilesTotal = files.Count, ItemsFound = found, CurrentFile = file,
                    });
                }
            })).ToList();
            AsyncHelper.WaitComplete(workers);
        }

        /// <summary>
        /// Depth-first walk with an explicit stack instead of recursion. Paths are yielded lazily,
        /// and abort stops the walk.
        /// </summary>
        private IEnumerable<string> Collect(List<string> paths)
        {
            var pending = new Stack<string>(paths.Where(p => !string.IsNullOrEmpty(p)));
            while (pending.Count > 0 && !_aborted)
            {
                string path = pending.Pop();
                // Exclusion is tested before the existence checks, so an excluded directory's
                // subtree is never entered.
                if (ExcludedDirectories.Any(d => Filter.IsUnder(path, d)))
                    continue;
                if (File.Exists(path))
                {
                    if (Filter.IsScannedOnDemand(path))
                        yield return path;
                    continue;
                }
                // Reparse points such as junctions and symbolic links are not followed, which
                // keeps link loops from repeating the walk.
                if (!Directory.Exists(path) || new DirectoryInfo(path).Attributes.HasFlag(FileAttributes.ReparsePoint))
                    continue;
                string[] entries;
                try
                {
                    entries = Directory.GetFileSystemEntries(path);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    // A directory that cannot be listed is skipped along with everything under it.
                    continue;
                }
                foreach (var entry in entries)
                    pending.Push(entry);
            }
        }

        public void Dispose()
        {
            // Set first so a Begin after Dispose throws.
            _disposed = true;
            AbortScan();
        }
    }
}
