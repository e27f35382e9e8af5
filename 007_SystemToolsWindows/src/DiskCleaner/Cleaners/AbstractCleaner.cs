using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Utilizr.Async;
using Utilizr.Logging;

namespace SystemToolsWindows.DiskCleaner.Cleaners
{
    /// <summary>
    /// Base of the cleaners: runs a subclass's scan on a set of worker threads, keeps its counts and
    /// the shared running totals, raises ItemScanned/ItemFound, and deletes the items it is given.
    /// </summary>
    public abstract class AbstractCleaner
    {
        private static readonly int WORKER_COUNT = Math.Max(1, Math.Min(Environment.ProcessorCount, 4));

        /// <summary>
        /// Shared by every worker of every cleaner, as the running totals are.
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

        /// <summary>
        /// While set, workers wait before their next file or folder.
        /// </summary>
        public bool IsPaused { get; set; }

        public long ItemScannedCount { get; protected set; }
        public long ItemScannedByteCount { get; protected set; }
        public long ItemsFoundCount { get; protected set; }
        public long ItemsFoundByteCount { get; protected set; }

        protected DiskCleanerTotals RunningTotals { get; private set; } = new DiskCleanerTotals();

        /// <summary>
        /// Scans with this cleaner's counts reset, adding to the given running totals; returns when
        /// the scan has ended.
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

        /// <summary>
        /// Deletes the item's file and raises ItemDeleted; a file that is already gone counts as
        /// deleted.
        /// </summary>
        public void DeleteItem(DiskItem item, DiskCleanerTotals runningTotals)
        {
            bool deleted = false;
            try
            {
                if (File.Exists(item.Path))
                {
                    File.SetAttributes(item.Path, FileAttributes.Normal);
                    File.Delete(item.Path);
                }
                deleted = !File.Exists(item.Path);
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e, "Cannot delete {0}", item.Path);
            }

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

        /// <summary>
        /// Runs the worker on each worker thread with its index, every worker starting as not
        /// finished, and returns when all of them have returned.
        /// </summary>
        protected void StartAndWaitOnWorkers(DiskCleanerInfo info, Action<int> worker)
        {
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
                        SetWorkerState(index, true);
                    }
                }) { IsBackground = true };
                threads.Add(thread);
                thread.Start();
            }

            foreach (var thread in threads)
                thread.Join();
        }

        /// <summary>
        /// Marks a worker finished (it found no work) or busy again.
        /// </summary>
        protected void SetWorkerState(int index, bool finished)
        {
            lock (this)
            {
                _workersFinished[index] = finished;
            }
        }

        /// <summary>
        /// True once every worker has found no work left.
        /// </summary>
        protected bool GetIsAllWorkersStateFinished()
        {
            lock (this)
            {
                return Array.TrueForAll(_workersFinished, f => f);
            }
        }

        protected void WaitUntilResumed()
        {
            while (IsPaused && !StopWork)
                Sleeper.Sleep(100);
        }

        /// <summary>
        /// Called under ITEM_SCANNED_LOCK once the counts include the file.
        /// </summary>
        protected void OnItemScanned(string path, long size, long count)
        {
            ItemScanned?.Invoke(this, new DiskItemScannedEventArgs
            {
                Item = NewItem(path, size, count),
                TotalScanned = RunningTotals.Scanned,
                TotalScannedBytes = RunningTotals.ScannedBytes,
            });
        }

        /// <summary>
        /// Called under ITEM_FOUND_LOCK once the counts include the file.
        /// </summary>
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
