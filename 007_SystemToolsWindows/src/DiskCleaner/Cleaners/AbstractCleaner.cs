using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Utilizr.Async;
using Utilizr.Logging;

namespace SystemToolsWindows.DiskCleaner.Cleaners
{
    /// <summary>
    /// Base for each disk cleaner. Subclasses scan in StartScanWork and raise ItemScanned and
    /// ItemFound; deletion is shared here.
    /// </summary>
    public abstract class AbstractCleaner
    {
        /// <summary>
        /// One to four worker threads: 8 cores gives 4, 2 cores gives 2, 1 core gives 1.
        /// </summary>
        private static readonly int WORKER_COUNT = Math.Max(1, Math.Min(Environment.ProcessorCount, 4));

        /// <summary>
        /// These locks are static, so every cleaner instance uses the same ones and shared totals
        /// are updated under one lock.
        /// </summary>
        protected static readonly object ITEM_SCANNED_LOCK = new object();
        protected static readonly object ITEM_FOUND_LOCK = new object();
        private static readonly object ITEM_DELETED_LOCK = new object();

        private bool[] _workersFinished = new bool[0];
        private volatile bool _stopWork;

        public event EventHandler<DiskItemScannedEventArgs> ItemScanned;
        public event EventHandler<DiskItemFoundEventArgs> ItemFound;
        public event EventHandler<DiskItemDeletedEventArgs> ItemDeleted;

        public abstract DiskCleanerType CleanerType { get; }

        public string LogCat => string.Format(ResourceStrings.an(), DiskCleanerManagement.LogCat, CleanerType);

        public bool StopWork
        {
            get { return _stopWork; }
            set { _stopWork = value; }
        }

        public bool IsPaused { get; set; }

        public long ItemScannedCount { get; protected set; }
        public long ItemScannedByteCount { get; protected set; }
        public long ItemsFoundCount { get; protected set; }
        public long ItemsFoundByteCount { get; protected set; }

        protected DiskCleanerTotals RunningTotals { get; private set; } = new DiskCleanerTotals();

        /// <summary>
        /// Per-cleaner counters reset on every scan. RunningTotals is shared with the other
        /// cleaners in the same run.
        /// </summary>
        public void StartScan(DiskCleanerInfo info, DiskCleanerTotals runningTotals)
        {
            RunningTotals = runningTotals;
            ItemScannedCount = 0;
            ItemScannedByteCount = 0;
            ItemsFoundCount = 0;
            ItemsFoundByteCount = 0;

            StartScanWork(info);
        }

        protected abstract void StartScanWork(DiskCleanerInfo info);

        public void DeleteItem(DiskItem item, DiskCleanerTotals runningTotals)
        {
            bool deleted = false;
            try
            {
                if (File.Exists(item.Path))
                {
                    // Clears read-only and similar attributes so File.Delete is not refused
                    // because of them.
                    File.SetAttributes(item.Path, FileAttributes.Normal);
                    File.Delete(item.Path);
                }
                // Success means the file is gone afterwards, so a file that was already missing
                // also counts as deleted.
                deleted = !File.Exists(item.Path);
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e, "Cannot delete {0}", item.Path);
            }

            // Totals and the event are updated under one lock, so each event reports totals that
            // match the deletions so far.
            lock (ITEM_DELETED_LOCK)
            {
                if (deleted)
                {
                    runningTotals.Deleted++;
                    runningTotals.DeletedBytes += item.Size;
                }

                ItemDeleted?.Invoke(this, new DiskItemDeletedEventArgs
                {
                    Item = item,
                    Deleted = deleted,
                    TotalDeleted = runningTotals.Deleted,
                    TotalDeletedBytes = runningTotals.DeletedBytes,
                });
            }
        }

        protected void StartAndWaitOnWorkers(DiskCleanerInfo info, Action<int> worker)
        {
            // Each run gets a new flag array, and every worker marks its own slot when done.
            lock (this)
            {
                _workersFinished = new bool[WORKER_COUNT];
            }

            var threads = new List<Thread>();
            for (int i = 0; i < WORKER_COUNT; i++)
            {
                int index = i;
                var thread = new Thread(() =>
                {
                    try
                    {
                        worker(index);
                    }
                    catch (Exception e)
                    {
                        Log.Exception(LogCat, e);
                    }
                    finally
                    {
                        // Set in finally, so a worker that throws still counts as finished.
                        SetWorkerState(index, true);
                    }
                }) { IsBackground = true };
                threads.Add(thread);
                thread.Start();
            }

            // Blocks the caller until every worker has returned.
            foreach (var thread in threads)
                thread.Join();
        }

        protected void SetWorkerState(int index, bool finished)
        {
            lock (this)
            {
                _workersFinished[index] = finished;
            }
        }

        protected bool GetIsAllWorkersStateFinished()
        {
            lock (this)
            {
                return Array.TrueForAll(_workersFinished, f => f);
            }
        }

        protected void WaitUntilResumed()
        {
            // Polls every 100 ms. A stop request also ends the wait.
            while (IsPaused && !StopWork)
                Sleeper.Sleep(100);
        }

        protected void OnItemScanned(string path, long size, long count)
        {
            // Reports RunningTotals as they stand, so subclasses update them before calling.
            ItemScanned?.Invoke(this, new DiskItemScannedEventArgs
            {
                Item = NewItem(path, size, count),
                TotalScanned = RunningTotals.Scanned,
                TotalScannedBytes = RunningTotals.ScannedBytes,
            });
        }

        protected void OnItemFound(string path, long size, long count)
        {
            ItemFound?.Invoke(this, new DiskItemFoundEventArgs
            {
                Item = NewItem(path, size, count),
                TotalFound = RunningTotals.Found,
                TotalFoundBytes = RunningTotals.FoundBytes,
            });
        }

        private DiskItem NewItem(string path, long size, long count)
        {
            return new DiskItem { Path = path, Size = size, Count = count, CleanerType = CleanerType };
        }
    }
}
