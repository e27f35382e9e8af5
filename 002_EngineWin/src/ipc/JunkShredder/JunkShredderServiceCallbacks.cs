/*
 * Implements the junk-shredder callback contract, turning each call received from the service into
 * a .NET event. Instance creates the single object on first access, and the private constructor
 * makes that the only way to get one. Each Task method runs its protected virtual On... method
 * synchronously, which raises the event through ?.Invoke. As a result, calls with no subscribers
 * do nothing, and a handler's exception ends up in the returned task.
 */
using System;
using Utilizr.Async;
using System.Threading.Tasks;
using Utilizr.IPC;
using SystemToolsWindows.DiskCleaner;

namespace Engine.Win.ipc.JunkShredder
{
    public class JunkShredderServiceCallbacks : IJunkShredderServiceCallbacks, ICallbackContext
    {
        static JunkShredderServiceCallbacks _instance = null;
        public static JunkShredderServiceCallbacks Instance
        {
            get
            {
                // The first read creates the object; every later read returns that same object.
                if (_instance == null)
                    _instance = new JunkShredderServiceCallbacks();
                return _instance;
            }
        }

        /// <summary>
        /// Scan events are grouped here, from started through scanned and found items to complete;
        /// typed events carry the args received from the service.
        /// </summary>
        public event EventHandler DiskScanStarted;
        public event EventHandler<DiskItemScannedEventArgs> DiskItemScanned;
        public event EventHandler<DiskItemFoundEventArgs> DiskItemFound;
        public event EventHandler DiskScanComplete;

        /// <summary>
        /// Clean events follow the same shape: started, one event per deleted item, then complete.
        /// </summary>
        public event EventHandler DiskCleanStarted;
        public event EventHandler<DiskItemDeletedEventArgs> DiskItemDeleted;
        public event EventHandler DiskCleanComplete;

        private JunkShredderServiceCallbacks()
        {
        }

        public async Task ScanStarted()
        {
            OnDiskScanStarted();
        }

        protected virtual void OnDiskScanStarted()
        {
            DiskScanStarted?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Handlers receive the same args object that arrived here.
        /// </summary>
        public async Task ItemFound(DiskItemFoundEventArgs args)
        {
            OnDiskItemFound(args);
        }

        protected virtual void OnDiskItemFound(DiskItemFoundEventArgs args)
        {
            DiskItemFound?.Invoke(this, args);
        }

        public async Task ItemScanned(DiskItemScannedEventArgs args)
        {
            OnDiskItemScanned(args);
        }

        protected virtual void OnDiskItemScanned(DiskItemScannedEventArgs args)
        {
            DiskItemScanned?.Invoke(this, args);
        }

        public async Task ScanComplete()
        {
            OnDiskScanComplete();
        }

        protected virtual void OnDiskScanComplete()
        {
            DiskScanComplete?.Invoke(this, new EventArgs());
        }

        public async Task CleanStarted()
        {
            OnDiskCleanStarted();
        }

        protected virtual void OnDiskCleanStarted()
        {
            DiskCleanStarted?.Invoke(this, new EventArgs());
        }

        public async Task ItemDeleted(DiskItemDeletedEventArgs args)
        {
            OnDiskItemDeleted(args);
        }

        protected virtual void OnDiskItemDeleted(DiskItemDeletedEventArgs args)
        {
            DiskItemDeleted?.Invoke(this, args);
        }

        public async Task CleanComplete()
        {
            OnDiskCleanComplete();
        }

        protected virtual void OnDiskCleanComplete()
        {
            DiskCleanComplete?.Invoke(this, new EventArgs());
        }



        /// <summary>
        /// Raised only from RaiseDisconnectEvent, with a fresh EventArgs.
        /// </summary>
        public event EventHandler Disconnected;
        public async Task RaiseDisconnectEvent()
        {
            this.Disconnected?.Invoke(this, new EventArgs());
        }
    }
}
