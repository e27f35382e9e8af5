/*
 * Receives the app service's callbacks in the client process and re-raises each one as a .NET
 * event on a single shared instance. Each callback method invokes its event only when handlers are
 * attached. The two permission callbacks return true when no handler is attached, so checks and
 * updates go ahead by default. Subscribers attach to the events on Instance.
 */
using System;
using System.Threading.Tasks;
using SharedDesktop.SoftwareUpdate;
using Utilizr.IPC;

namespace Engine.Win.ipc.SSApp
{
    public class SSAppServiceCallbacks : ISSAppServiceCallbacks, ICallbackContext
    {
        /// <summary>
        /// Creates the instance on first use inside the lock, so concurrent first calls still share
        /// one object.
        /// </summary>
        public static SSAppServiceCallbacks Instance
        {
            get
            {
                lock (INSTANCE_LOCK)
                    return _instance ?? (_instance = new SSAppServiceCallbacks());
            }
        }
        private static SSAppServiceCallbacks _instance;
        private static object INSTANCE_LOCK = new object();

        public event EventHandler Disconnected;
        public event EventHandler LogsFlushed;
        public event AllowUpdateEventHandler AllowCheckForUpdate;
        public event UpdateEventHandler CheckingForUpdates;
        public event UpdateEventHandler UpdateFound;
        public event UpdateEventHandler NoUpdateRequired;
        public event AllowUpdateEventHandler AllowUpdate;
        public event UpdateEventHandler ApplyingUpdate;
        public event UpdateStatusHandler UpdateStatusChanged;
        public event UpdateFailedHandler UpdateFailed;
        public event UpdateEventHandler UpdatedSuccessfully;
        public event UpdateEventHandler RestartRequired;

        /// <summary>
        /// Private, so Instance is the only way to get an object.
        /// </summary>
        private SSAppServiceCallbacks()
        {
        }

        public async Task SendLogsFlushed()
        {
            OnLogsFlushed();
        }

        protected virtual void OnLogsFlushed()
        {
            // Raised only when the service reports that it has flushed its logs.
            LogsFlushed?.Invoke(this, new EventArgs());
        }

        public async Task RaiseDisconnectEvent()
        {
            Disconnected?.Invoke(this, new EventArgs());
        }

        public async Task<bool> UpdaterAllowCheckingForUpdates(bool isUserInitiated)
        {
            // With no handler attached the answer is true. With several handlers, a multicast
            // delegate returns only the last handler's value.
            return AllowCheckForUpdate?.Invoke(isUserInitiated) ?? true;
        }

        public async Task UpdaterCheckingForUpdates(bool isUserInitiated)
        {
            CheckingForUpdates?.Invoke(isUserInitiated);
        }

        public async Task UpdaterUpdatesFound(bool isUserInitiated)
        {
            UpdateFound?.Invoke(isUserInitiated);
        }

        public async Task UpdaterNoUpdateRequired(bool isUserInitiated)
        {
            NoUpdateRequired?.Invoke(isUserInitiated);
        }

        public async Task<bool> UpdaterAllowUpdate(bool isUserInitiated)
        {
            // Same default as the check permission: no handler means the update is allowed.
            return AllowUpdate?.Invoke(isUserInitiated) ?? true;
        }

        public async Task UpdaterApplyingUpdate(bool isUserInitiated)
        {
            ApplyingUpdate?.Invoke(isUserInitiated);
        }

        public async Task UpdaterUpdateStatusChanged(bool isUserInitiated, double percent, UpdateProgressStatus status)
        {
            // Percent and status are passed through exactly as the service sent them.
            UpdateStatusChanged?.Invoke(isUserInitiated, percent, status);
        }

        public async Task UpdaterUpdateFailed(bool isUserInitiated, string errorMessage)
        {
            UpdateFailed?.Invoke(isUserInitiated, errorMessage);
        }

        public async Task UpdaterUpdatedSuccessfully(bool isUserInitiated)
        {
            UpdatedSuccessfully?.Invoke(isUserInitiated);
        }

        public async Task UpdaterRestartRequired(bool isUserInitiated)
        {
            RestartRequired?.Invoke(isUserInitiated);
        }
    }
}
