using System;
using System.Collections.Generic;
using System.Linq;
using SystemToolsWindows.DiskCleaner.Cleaners;
using Utilizr.Async;
using Utilizr.Collections;
using Utilizr.Logging;

namespace SystemToolsWindows.DiskCleaner
{
    public class DiskCleanerManagement
    {
        public static string LogCat => nameof(DiskCleanerManagement);

        private readonly List<AbstractCleaner> _cleaners;
        private readonly ConcurrentQueue<DiskItem> _cleanQueue = new ConcurrentQueue<DiskItem>();
        private volatile bool _isBusy;
        private volatile bool _stopWork;

        public event EventHandler<DiskItemFoundEventArgs> ItemFound;
        public event EventHandler<DiskItemScannedEventArgs> ItemScanned;
        public event EventHandler<DiskItemDeletedEventArgs> ItemDeleted;

        public DiskCleanerManagement()
        {
            _cleaners = new List<AbstractCleaner>
            {
                new WindowsErrorReportingFilesCleaner(),
            };

            foreach (var cleaner in _cleaners)
            {
                // Cleaner events are re-raised with this manager as the sender.
                cleaner.ItemFound += (s, e) => ItemFound?.Invoke(this, e);
                cleaner.ItemScanned += (s, e) => ItemScanned?.Invoke(this, e);
                cleaner.ItemDeleted += (s, e) => ItemDeleted?.Invoke(this, e);
            }
        }

        public bool IsBusy => _isBusy;

        public bool StopWork
        {
            get { return _stopWork; }
            // The value also goes to every cleaner, so their own loops see a stop.
            set
            {
                _stopWork = value;
                foreach (var cleaner in _cleaners)
                    cleaner.StopWork = value;
            }
        }

        public void StartDiskScan(DiskCleanerInfo info, bool includeDownloads, AsyncCallback callback)
        {
            Begin(() =>
            {
                // One totals object is shared by all cleaners, so counts accumulate across the
                // whole scan.
                var totals = new DiskCleanerTotals();
                foreach (var cleaner in _cleaners)
                {
                    if (StopWork)
                        break;

                    cleaner.StartScan(info, totals);
                }
            }, callback);
        }

        /// <summary>
        /// Items can be queued in chunks. A running clean picks up whatever is queued before the
        /// queue runs empty.
        /// </summary>
        public void QueueDiskCleanChunk(IEnumerable<DiskItem> items)
        {
            _cleanQueue.Enqueue(items);
        }

        public void StartDiskClean(DiskCleanerInfo info, AsyncCallback callback)
        {
            Begin(() =>
            {
                var totals = new DiskCleanerTotals();
                DiskItem item;
                while (!StopWork && _cleanQueue.TryDequeue(out item))
                {
                    // Items are routed by CleanerType. An item whose type has no cleaner is logged
                    // and dropped.
                    var cleaner = _cleaners.FirstOrDefault(c => c.CleanerType == item.CleanerType);
                    if (cleaner == null)
                    {
                        Log.Info(LogCat, "No cleaner for {0}", item.CleanerType);
                        continue;
                    }

                    cleaner.DeleteItem(item, totals);
                }

                // A stopped clean discards the rest, so the next clean starts from an empty queue.
                if (StopWork)
                    _cleanQueue.Clear();
            }, callback);
        }

        private void Begin(Utilizr.Async.Action work, AsyncCallback callback)
        {
            // Reset on each start, which also clears the stop flag on every cleaner.
            StopWork = false;
            _isBusy = true;
            AsyncHelper.BeginExecute(() =>
            {
                try
                {
                    work();
                }
                finally
                {
                    _isBusy = false;
                }
            }, callback);
        }
    }
}
