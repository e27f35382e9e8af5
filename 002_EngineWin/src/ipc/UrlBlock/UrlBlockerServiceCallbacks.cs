/*
 * Turns URL-blocker IPC callbacks into .NET events for in-process code. The Raise* methods fire
 * Disconnected, Enabled and Disabled, and the Notify* methods fire UrlBlocked and UrlWarning
 * through their protected On* raisers. Handlers run synchronously inside the async methods, so
 * each returned task completes only after they finish. Instance lazily creates one shared object
 * on first access.
 */
using System;
using System.Threading.Tasks;
using Utilizr.IPC;

namespace Engine.Win.ipc.UrlBlock
{
    public class UrlBlockerServiceCallbacks : IUrlBlockerServiceCallbacks, ICallbackContext
    {
        private static UrlBlockerServiceCallbacks _instance;
        public static UrlBlockerServiceCallbacks Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UrlBlockerServiceCallbacks();
                }

                return _instance;
            }
        }

        public event EventHandler Disconnected;
        public async Task RaiseDisconnectEvent()
        {
            Disconnected?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler Enabled;
        public async Task RaiseEnabledEvent()
        {
            Enabled?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler Disabled;
        public async Task RaiseDisabledEvent()
        {
            Disabled?.Invoke(this, EventArgs.Empty);
        }

        public async Task NotifyUrlBlocked(UrlBlockedEventArgs urlBlockArgs)
        {
            OnUrlBlocked(urlBlockArgs);
        }
        /// <summary>
        /// Overridable so a subclass can intercept blocked-URL notifications; when no handlers are
        /// attached, nothing happens.
        /// </summary>
        protected virtual void OnUrlBlocked(UrlBlockedEventArgs args)
        {    
            UrlBlocked?.Invoke(this, args);
        }

        public event EventHandler<UrlBlockedEventArgs> UrlBlocked;


        public async Task NotifyUrlWarning(UrlWarningEventArgs urlWarningArgs)
        {
            OnUrlWarning(urlWarningArgs);
        }
        protected virtual void OnUrlWarning(UrlWarningEventArgs args)
        {
            UrlWarning?.Invoke(this, args);
        }

        public event EventHandler<UrlWarningEventArgs> UrlWarning;
    }
}
