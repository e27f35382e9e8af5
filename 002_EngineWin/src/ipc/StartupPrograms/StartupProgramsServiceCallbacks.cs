/*
 * Receives startup-program callbacks from the service over IPC and re-raises each one as a .NET
 * event for in-process listeners. Every task-returning interface method calls its protected On*
 * method, which invokes the event only when it has handlers. The async methods contain no await,
 * so handlers run synchronously and the returned task completes after they return. A handler
 * exception is captured in that task rather than thrown at the call site. A single instance,
 * created lazily on first access to Instance, is shared by every subscriber.
 */
using System;
using System.Threading.Tasks;
using SystemToolsWindows.StartupItems;
using Utilizr.IPC;

namespace Engine.Win.ipc.StartupPrograms
{
    public class StartupProgramsServiceCallbacks : IStartupProgramServiceCallbacks, ICallbackContext
    {
        static StartupProgramsServiceCallbacks _instance;
        public static StartupProgramsServiceCallbacks Instance
        {
            // The private constructor leaves Instance as the only way to get an object; the first
            // read creates it and later reads return the same one.
            get { return _instance ?? (_instance = new StartupProgramsServiceCallbacks()); }
        }

        StartupProgramsServiceCallbacks()
        {
        }

        public async Task ScanStarted()
        {
            OnStartupProgramsScanStarted();
        }

        public event EventHandler StartupProgramsScanStarted;
        protected virtual void OnStartupProgramsScanStarted()
        {
            // The start and complete notifications carry empty EventArgs, so listeners learn only
            // that the phase occurred.
            StartupProgramsScanStarted?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// The args are handed to StartupProgramsItemFound listeners unchanged.
        /// </summary>
        public async Task ItemFound(StartupProgramEventArgs args)
        {
            OnStartupProgramsItemFound(args);
        }

        public async Task ItemLocationScanning(StartupProgramLocationScanningEventArgs args)
        {
            OnStartupProgramsLocationScanning(args);
        }

        public event EventHandler<StartupProgramLocationScanningEventArgs> StartupProgramsLocationScanning;
        public event EventHandler<StartupProgramEventArgs> StartupProgramsItemFound;
        protected virtual void OnStartupProgramsItemFound(StartupProgramEventArgs args)
        {
            StartupProgramsItemFound?.Invoke(this, args);
        }
        protected virtual void OnStartupProgramsLocationScanning(StartupProgramLocationScanningEventArgs args)
        {
            StartupProgramsLocationScanning?.Invoke(this, args);
        }

        public async Task ScanComplete()
        {
            OnStartupProgramsScanComplete();
        }

        public event EventHandler StartupProgramsScanComplete;
        protected virtual void OnStartupProgramsScanComplete()
        {
            StartupProgramsScanComplete?.Invoke(this, new EventArgs());
        }

        public async Task ApplyStateChangesStarted()
        {
            OnStartupProgramsApplyStateChangesStarted();
        }

        public event EventHandler StartupProgramsApplyStateChangesStarted;
        protected virtual void OnStartupProgramsApplyStateChangesStarted()
        {
            StartupProgramsApplyStateChangesStarted?.Invoke(this, new EventArgs());
        }

        public async Task StateChanged(StartupProgramEventArgs args)
        {
            OnStartupProgramsStateChanged(args);
        }

        public event EventHandler<StartupProgramEventArgs> StartupProgramsStateChanged;
        protected virtual void OnStartupProgramsStateChanged(StartupProgramEventArgs args)
        {
            StartupProgramsStateChanged?.Invoke(this, args);
        }

        public async Task ApplyStateChangesComplete()
        {
            OnStartupProgramsApplyStateChangesComplete();
        }

        public event EventHandler StartupProgramsApplyStateChangesComplete;
        protected virtual void OnStartupProgramsApplyStateChangesComplete()
        {
            StartupProgramsApplyStateChangesComplete?.Invoke(this, new EventArgs());
        }

        public async Task RemoveDuplicateStarted()
        {
            OnStartupProgramsRemoveDuplicateStarted();
        }

        /// <summary>
        /// RemoveDuplicateStarted raises this event; listeners subscribe under the plural event
        /// name, while the callback and its raiser use the singular.
        /// </summary>
        public event EventHandler StartupProgramsRemoveDuplicatesStarted;
        protected virtual void OnStartupProgramsRemoveDuplicateStarted()
        {
            StartupProgramsRemoveDuplicatesStarted?.Invoke(this, new EventArgs());
        }

        public async Task RemoveDuplicateComplete()
        {
            OnStartupProgramsRemoveDuplicateComplete();
        }

        public event EventHandler StartupProgramsRemoveDuplicatesComplete;
        protected virtual void OnStartupProgramsRemoveDuplicateComplete()
        {
            StartupProgramsRemoveDuplicatesComplete?.Invoke(this, new EventArgs());
        }

        public event EventHandler Disconnected;
        /// <summary>
        /// Comes from ICallbackContext rather than the service callbacks; it raises Disconnected
        /// synchronously to all listeners, and no other member here raises that event.
        /// </summary>
        public async Task RaiseDisconnectEvent()
        {
            Disconnected?.Invoke(this, new EventArgs());
        }
    }
}
