/*
 * Exposes junk-file scanning and cleaning over named-pipe IPC. It passes requests to a
 * DiskCleanerManagement instance and broadcasts that manager's progress to callback subscribers.
 * Most requests check the caller's Message with the Authenticator and return false or nothing when
 * the check fails. QueueCleanChunk hands DiskItem batches to the manager, and StartScan and
 * StartClean each send a started notice, plus a complete notice through their completion
 * callbacks. The manager's ItemFound, ItemScanned and ItemDeleted events are rebroadcast to every
 * subscriber, and exceptions in requests are logged and turned into a false or empty result.
 */
using SharedDesktop.Security.Quarantine;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Utilizr.Async;
using Utilizr.IPC;
using Utilizr.Logging;
using UiPath.CoreIpc;
using static ho.td;
using static SharedDesktop.Security.Quarantine.QuarantineManager;
using SystemToolsWindows.DiskCleaner;

namespace Engine.Win.ipc.JunkShredder
{
    public class JunkShredderService : IJunkShredderService, IDuplexService, IAuthenticatedService
    {
        public const string ADDRESS = "net.pipe://localhost/jdiss/jdijunkshredderservice";
        private const string KEY = "<junk-shredder-service-key>";
        /// <summary>
        /// Log category for this class's Log.Exception calls; GM() is called on each read.
        /// </summary>
        public static string LogCat => GM();

        /// <summary>
        /// One manager serves both scans and cleans; StartScan and StartClean both refuse to start
        /// while it reports IsBusy.
        /// </summary>
        DiskCleanerManagement _diskManagement;
        private ServiceCallbackManager<IJunkShredderServiceCallbacks> _callbackManager;
        private IntPtr _userToken = IntPtr.Zero;
        private Authenticator<IJunkShredderServiceCallbacks> _authenticator;

        public JunkShredderService()
        {
            _authenticator = new Authenticator<IJunkShredderServiceCallbacks>(Gm(), LogCat, true);

            _callbackManager = new ServiceCallbackManager<IJunkShredderServiceCallbacks>();

            _diskManagement = new DiskCleanerManagement();
            // These lambdas drop the sender and forward only the event args, so subscribers never
            // receive the manager object.
            _diskManagement.ItemFound += (s, e) =>
            {
                OnItemFound(e);
            };
            _diskManagement.ItemDeleted += (s, e) =>
            {
                OnItemDeleted(e);
            };
            _diskManagement.ItemScanned += (s, e) =>
            {
                OnItemScanned(e);
            };
        }

        public async Task Ping() { }

        public async Task<AuthResult> Authenticate(string token, Message message)
            => _authenticator.Authenticate(token, message);

        /// <summary>
        /// Adds the client behind this Message to the set that every On... broadcast reaches.
        /// </summary>
        public async Task RegisterForCallbacks(Message message) => _callbackManager.AddSubscriber(message);

        public async Task<bool> SetIdentity(uint pid, Message message)
        {
            return false;
        }

        #region ScanForDisk
        public async Task AbortScan(Message message)
        {
            if (!_authenticator.IsAuthenticated(message)) return;

            try
            {
                // Repeat aborts do nothing while StopWork is true.
                if (_diskManagement.StopWork) return;
                // For example, with the manager busy, ScanComplete is broadcast at once; with it
                // idle, only StopWork is set.
                bool wasBusy = _diskManagement.IsBusy;
                _diskManagement.StopWork = true;
                if (wasBusy)
                    OnScanComplete();
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }
        }

        /// <summary>
        /// info and includeDownloads are passed to StartDiskScan unchanged; returns true only after
        /// an authenticated, idle start that did not throw.
        /// </summary>
        public async Task<bool> StartScan(DiskCleanerInfo info, bool includeDownloads, Message message)
        {
            if (!_authenticator.IsAuthenticated(message))
            {
                return false;
            }

            try
            {
                if (_diskManagement.IsBusy) return false;

                // This callback runs when the scan ends and broadcasts ScanComplete.
                _diskManagement.StartDiskScan(info, includeDownloads, new AsyncCallback(o =>
                {
                    OnScanComplete();
                }));

                // Queued only after StartDiskScan has returned, so a failed start sends no
                // ScanStarted.
                AsyncHelper.BeginExecute(new Utilizr.Async.Action(() =>
                {
                    OnScanStarted();
                }));
                return true;
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }
            return false;
        }

        protected virtual void OnScanStarted()
        {
            _callbackManager.InvokeAll(p => p.Wrapper().ScanStarted());
        }
        protected virtual void OnItemFound(DiskItemFoundEventArgs args)
        {
            _callbackManager.InvokeAll(p => p.Wrapper().ItemFound(args));
        }
        /// <summary>
        /// ItemScanned is a separate event from ItemFound, with its own args type, and is forwarded
        /// the same way.
        /// </summary>
        protected virtual void OnItemScanned(DiskItemScannedEventArgs args)
        {
            _callbackManager.InvokeAll(p => p.Wrapper().ItemScanned(args));
        }
        protected virtual void OnScanComplete()
        {
            _callbackManager.InvokeAll(p => p.Wrapper().ScanComplete());
        }
        #endregion

        #region CleanFromDisk

        /// <summary>
        /// Does not consult IsBusy. Returns false only for an unauthenticated caller or when
        /// QueueDiskCleanChunk throws.
        /// </summary>
        public async Task<bool> QueueCleanChunk(IEnumerable<DiskItem> pathsToDeleteChunk, Message message)
        {
            if (!_authenticator.IsAuthenticated(message))
            {
                return false;
            }

            try
            {
                _diskManagement.QueueDiskCleanChunk(pathsToDeleteChunk);
                return true;
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }
            return false;
        }

        /// <summary>
        /// Same gating as StartScan: an authenticated caller, an idle manager and no exception are
        /// all needed for true.
        /// </summary>
        public async Task<bool> StartClean(DiskCleanerInfo info, Message message)
        {
            if (!_authenticator.IsAuthenticated(message))
            {
                return false;
            }

            try
            {
                if (_diskManagement.IsBusy) return false;

                // Unlike the scan callback, this one first calls AsyncHelper.EndExecute on the
                // result and logs anything it throws; the finally block sends CleanComplete
                // whether or not EndExecute throws.
                _diskManagement.StartDiskClean(info, new AsyncCallback(ar =>
                {
                    try
                    {
                        AsyncHelper.EndExecute(ar);
                    }
                    catch (Exception e)
                    {
                        Log.Exception(LogCat, e);
                    }
                    finally
                    {
                        OnCleanComplete();
                    }
                }));
                AsyncHelper.BeginExecute(new Utilizr.Async.Action(() =>
                {
                    OnCleanStarted();
                }));
                return true;
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }
            return false;
        }

        protected virtual void OnCleanStarted()
        {
            _callbackManager.InvokeAll(p => p.Wrapper().CleanStarted());
        }
        /// <summary>
        /// Forwards each deletion's args object unchanged to every subscriber.
        /// </summary>
        protected virtual void OnItemDeleted(DiskItemDeletedEventArgs args)
        {
            _callbackManager.InvokeAll(p => p.Wrapper().ItemDeleted(args));
        }

        protected virtual void OnCleanComplete()
        {
            _callbackManager.InvokeAll(p => p.Wrapper().CleanComplete());
        }
        #endregion
    }
}
