/*
 * Implements the applications callback contract, turning each call received from the service into
 * a .NET event that local code can subscribe to. One shared object is reached through Instance,
 * which creates it on first access; the private constructor keeps other code from building more.
 * Each public Task method calls a protected virtual On... method, which raises the matching event
 * with ?.Invoke, so a call with no subscribers does nothing. The methods contain no await, so
 * handlers run synchronously inside the call, and an exception thrown by a handler is stored in
 * the returned task instead of being thrown to the caller.
 */
using System;
using Utilizr.Async;
using System.Threading.Tasks;
using Utilizr.IPC;
using SystemToolsWindows.Applications;

namespace Engine.Win.ipc.Applications
{
    public class ApplicationsServiceCallbacks : IApplicationsServiceCallbacks, ICallbackContext
    {
        /// <summary>
        /// Backing field for Instance; it stays null until Instance is first read.
        /// </summary>
        static ApplicationsServiceCallbacks _instance = null;
        public static ApplicationsServiceCallbacks Instance
        {
            get
            {
                // The first read creates the object; every later read returns that same object.
                if (_instance == null)
                    _instance = new ApplicationsServiceCallbacks();
                return _instance;
            }
        }

        /// <summary>
        /// Events match the callback methods one to one; the three typed with ApplicationsEventArgs
        /// pass the received args through, and the rest get a fresh EventArgs.
        /// </summary>
        public event EventHandler ApplicationsScanStarted;
        public event EventHandler<ApplicationsEventArgs> ApplicationsItemFound;
        public event EventHandler<ApplicationsEventArgs> ApplicationsItemStartingUninstall;
        public event EventHandler<ApplicationsEventArgs> ApplicationsItemUninstalled;
        public event EventHandler ApplicationsScanComplete;
        public event EventHandler ApplicationsSetProgramsToUninstallStarted;
        public event EventHandler ApplicationsSetProgramsToUninstallComplete;
        public event EventHandler ApplicationsUninstallWorkerStarting;
        public event EventHandler ApplicationsUninstallWorkerCompleting;
        public event EventHandler ApplicationsUninstallForXpAndLowerStarted;
        public event EventHandler ApplicationsUninstallForXpAndLowerComplete;

        /// <summary>
        /// Private, so code outside this class gets the object only through Instance.
        /// </summary>
        private ApplicationsServiceCallbacks()
        {
        }

        /// <summary>
        /// Returns an already completed task after every ScanStarted handler has run.
        /// </summary>
        public async Task ScanStarted()
        {
            OnApplicationsScanStarted();
        }

        protected virtual void OnApplicationsScanStarted()
        {
            // A new EventArgs is created for each raise; ?.Invoke skips the call when no handler
            // is attached.
            ApplicationsScanStarted?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Handlers receive the same args object that arrived here.
        /// </summary>
        public async Task ItemFound(ApplicationsEventArgs args)
        {
            OnApplicationsItemFound(args);
        }

        protected virtual void OnApplicationsItemFound(ApplicationsEventArgs args)
        {
            ApplicationsItemFound?.Invoke(this, args);
        }

         public async Task ItemStartingUninstall(ApplicationsEventArgs args)
        {
            OnApplicationsItemStartingUninstall(args);
        }

        protected virtual void OnApplicationsItemStartingUninstall(ApplicationsEventArgs args)
        {
            ApplicationsItemStartingUninstall?.Invoke(this, args);
        }

        public async Task ItemUninstalled(ApplicationsEventArgs args)
        {
            OnApplicationsItemUninstalled(args);
        }

        protected virtual void OnApplicationsItemUninstalled(ApplicationsEventArgs args)
        {
            ApplicationsItemUninstalled?.Invoke(this, args);
        }

        public async Task ScanComplete()
        {
            OnApplicationsScanComplete();
        }

        protected virtual void OnApplicationsScanComplete()
        {
            ApplicationsScanComplete?.Invoke(this, new EventArgs());
        }
        public async Task SetProgramsToUninstallStarted()
        {
            OnApplicationsSetProgramsToUninstallStarted();
        }

        protected virtual void OnApplicationsSetProgramsToUninstallStarted()
        {
            ApplicationsSetProgramsToUninstallStarted?.Invoke(this, new EventArgs());
        }
        public async Task SetProgramsToUninstallComplete()
        {
            OnApplicationsSetProgramsToUninstallComplete();
        }

        protected virtual void OnApplicationsSetProgramsToUninstallComplete()
        {
            ApplicationsSetProgramsToUninstallComplete?.Invoke(this, new EventArgs());
        }

        public async Task UninstallWorkerStarting()
        {
            OnApplicationsUninstallWorkerStarting();
        }

        protected virtual void OnApplicationsUninstallWorkerStarting()
        {
            ApplicationsUninstallWorkerStarting?.Invoke(this, new EventArgs());
        }

        public async Task UninstallWorkerCompleting()
        {
            OnApplicationsUninstallWorkerCompleting();
        }

        protected virtual void OnApplicationsUninstallWorkerCompleting()
        {
            ApplicationsUninstallWorkerCompleting?.Invoke(this, new EventArgs());
        }
                
        /// <summary>
        /// Follows the same pattern: the task completes once the On... method has raised the event.
        /// </summary>
        public async Task UninstallForXpAndLowerStarted()
        {
            OnApplicationsUninstallForXpAndLowerStarted();
        }

        protected virtual void OnApplicationsUninstallForXpAndLowerStarted()
        {
            ApplicationsUninstallForXpAndLowerStarted?.Invoke(this, new EventArgs());
        }

        public async Task UninstallForXpAndLowerComplete()
        {
            OnApplicationsUninstallForXpAndLowerComplete();
        }

        protected virtual void OnApplicationsUninstallForXpAndLowerComplete()
        {
            ApplicationsUninstallForXpAndLowerComplete?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Raised only from RaiseDisconnectEvent; nothing else in this class fires it.
        /// </summary>
        public event EventHandler Disconnected;
        public async Task RaiseDisconnectEvent()
        {
            this.Disconnected?.Invoke(this, new EventArgs());
        }
    }
}
