/*
 * Implements the startup-programs IPC service: clients authenticate, subscribe for callbacks, then
 * ask for a scan, an enable/disable state change or a duplicate removal. Each operation checks
 * authentication and the manager's IsBusy flag, launches the work on StartupProgramManagement with
 * a completion delegate and a started notification, and returns true at once. Events the manager
 * raises during the work are forwarded to every subscriber through
 * ServiceCallbackManager.InvokeAll and the blocking callback wrappers. Items with invalid
 * surrogate pairs are dropped on the way. One manager instance serves all callers, so IsBusy is
 * the single guard against overlapping work.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Utilizr;
using Utilizr.Async;
using Utilizr.IPC;
using Utilizr.Logging;
using SystemToolsWindows.StartupItems;
using UiPath.CoreIpc;

namespace Engine.Win.ipc.StartupPrograms
{
    public class StartupProgramsService : IStartupProgramService, IDuplexService, IAuthenticatedService
    {
        public static string LogCat { get { return ho.td.GE(); } }
        public const string ADDRESS = @"net.pipe://localhost/jdiss/jdistartupprogramsservice";
        const string KEY = "<IPC_KEY>";

        ServiceCallbackManager<IStartupProgramServiceCallbacks> _callbackManager;
        /// <summary>
        /// The single worker behind all operations; its IsBusy and StopWork flags coordinate Scan,
        /// AbortScan, ApplyStateChange and RemoveDuplicates.
        /// </summary>
        StartupProgramManagement _startupProgramManagement;
        Authenticator<IStartupProgramServiceCallbacks> _authenticator;

        public StartupProgramsService()
        {
            _authenticator = new Authenticator<IStartupProgramServiceCallbacks>(ho.td.Ge(), LogCat, true);
            _callbackManager = new ServiceCallbackManager<IStartupProgramServiceCallbacks>();
            _startupProgramManagement = new StartupProgramManagement();
            _startupProgramManagement.AllowMultipleStateChange = true;
            // The manager's events are routed to the On* methods, which filter and broadcast them;
            // the handlers are attached once here and stay attached for the service's lifetime.
            _startupProgramManagement.StartupItemLocationScanning += (s, e) => OnLocationScanning(e);
            _startupProgramManagement.StartupItemFound += (s, e) => OnItemFound(e);
            _startupProgramManagement.StartupItemStateChanged += (s, e) => OnStateChanged(e); ;
            _startupProgramManagement.ItemFoundDelayMs = 500;
            _startupProgramManagement.ItemLocationScanningDelayMs = 500;

            // ToList copies the exclusion strings into a new list, so later changes to the
            // manager's list do not alter TuneUpExclusions.ExcludedAvStrings.
            _startupProgramManagement.WhitelistAppsExtra = TuneUpExclusions.ExcludedAvStrings.ToList();
        }

        public async Task<AuthResult> Authenticate(string token, Message message)
        {
            return _authenticator.Authenticate(token, message);
        }

        /// <summary>
        /// Records the caller behind the message as a subscriber so later InvokeAll broadcasts
        /// reach it; registering starts no work.
        /// </summary>
        public async Task RegisterForCallbacks(Message message)
        {
            _callbackManager.AddSubscriber(message);
        }
        /// <summary>
        /// Returns true once the scan is launched; the scan runs on after this returns, and its end
        /// is reported when the completion delegate calls OnScanComplete. False means the caller is
        /// not authenticated, the manager is busy, or an exception was logged.
        /// </summary>
        public async Task<bool> Scan(string userSID, Message message)
        {
            if (!_authenticator.IsAuthenticated(message))
            {
                return false;
            }

            try
            {

                if (_startupProgramManagement.IsBusy)
                {
                    return false;
                }
                // ScanStarted is broadcast before StartScanning so subscribers see it ahead of any
                // item or location event; if the broadcast throws, the catch below logs it and the
                // scan never starts.
                OnScanStarted();

                _startupProgramManagement.StartScanning(userSID, delegate (IAsyncResult o){
                    OnScanComplete();
                });

                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, ho.td.F());
            }

            return false;
        }

        public async Task Ping()
        {

        }

        /// <summary>
        /// Sets StopWork to ask the manager to stop and, if work was running, broadcasts
        /// ScanComplete at once. If StopWork is already set, the method returns early, so a
        /// repeated abort sends no second ScanComplete from here.
        /// </summary>
        public async Task AbortScan(Message message)
        {
            if (!_authenticator.IsAuthenticated(message))
            {
                return;
            }

            try
            {
                if (_startupProgramManagement.StopWork)
                {
                    return;
                }

                // IsBusy is read before StopWork is set, so the decision to notify reflects
                // whether work was running when the abort arrived; an abort while idle only sets
                // the flag.
                bool needFire = _startupProgramManagement.IsBusy;

                _startupProgramManagement.StopWork = true;

                if (needFire)
                {
                    OnScanComplete();
                }
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, ho.td.F());
            }
        }

        protected virtual void OnScanStarted()
        {
            _callbackManager.InvokeAll(delegate (IStartupProgramServiceCallbacks i)
            {
                i.Wrapper().ScanStarted();
            });
        }

        /// <summary>
        /// Checks the item's Name, Publisher, IconDataPath and TooltipString, then each entry's
        /// Location and Data; when Data is null, only the four top-level fields are checked.
        /// </summary>
        bool ContainsInvalidSurrogatePair(StartupProgramEventArgs e)
        {
            if (e.Name.HasInvalidSurrogatePair() || 
                e.Publisher.HasInvalidSurrogatePair() ||
                e.IconDataPath.HasInvalidSurrogatePair() ||
                e.TooltipString.HasInvalidSurrogatePair())
            {
                return true;
            }

            if (e.Data == null)
            {
                return false;
            }

            foreach(var start in e.Data)
            {
                if (start.Location.HasInvalidSurrogatePair() || start.Data.HasInvalidSurrogatePair())
                {
                    return true;
                }
            }

            return false;
        }

        protected virtual void OnItemFound(StartupProgramEventArgs e)
        {
            try
            {
                // Items that fail the check are logged and sent to no subscriber.
                if (ContainsInvalidSurrogatePair(e))
                {
                    Log.Info(LogCat, ho.td.GF());
                    return;
                }

                _callbackManager.InvokeAll(delegate (IStartupProgramServiceCallbacks i)
                {
                    i.Wrapper().ItemFound(e);

                });
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, ho.td.F());
            }
        }

        protected virtual void OnLocationScanning(StartupProgramLocationScanningEventArgs e)
        {
            try
            {
                if (e.Location.HasInvalidSurrogatePair())
                {
                    Log.Info(LogCat, ho.td.Gf());
                    return;
                }

                _callbackManager.InvokeAll(delegate (IStartupProgramServiceCallbacks i)
                {
                    i.Wrapper().ItemLocationScanning(e);

                });
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, ho.td.F());
            }
        }

        protected virtual void OnScanComplete()
        {
            _callbackManager.InvokeAll(delegate (IStartupProgramServiceCallbacks i)
            {
                i.Wrapper().ScanComplete();
            });
        }

        /// <summary>
        /// Follows the same flow as Scan: authenticate, refuse while busy, broadcast
        /// ApplyStateChangesStarted, then launch the change with a delegate that broadcasts
        /// ApplyStateChangesComplete. StateChanged reaches subscribers through OnStateChanged
        /// whenever the manager raises StartupItemStateChanged.
        /// </summary>
        public async Task<bool> ApplyStateChange(StartupProgramEventArgs startupProgram, bool newStateIsEnabled, string userSID, Message message)
        {
            if (!_authenticator.IsAuthenticated(message))
            {
                return false;
            }

            try
            {

                if (_startupProgramManagement.IsBusy)
                {
                    return false;
                }

                OnApplyStateChangesStarted();

                _startupProgramManagement.ApplyStateChange(startupProgram, newStateIsEnabled, userSID, delegate (IAsyncResult o){
                    OnApplyStateChangesComplete();
                });

                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, ho.td.F());
            }

            return false;
        }

        protected virtual void OnApplyStateChangesStarted()
        {
            _callbackManager.InvokeAll(delegate (IStartupProgramServiceCallbacks i)
            {
                i.Wrapper().ApplyStateChangesStarted();
            });
        }

        /// <summary>
        /// Unlike OnItemFound, this applies no surrogate-pair filter and no catch, so the args are
        /// broadcast as received and exceptions go back to the manager's event raise.
        /// </summary>
        protected virtual void OnStateChanged(StartupProgramEventArgs e)
        {
            _callbackManager.InvokeAll(delegate (IStartupProgramServiceCallbacks i)
            {
                i.Wrapper().StateChanged(e);
            });
        }

        protected virtual void OnApplyStateChangesComplete()
        {
            _callbackManager.InvokeAll(delegate (IStartupProgramServiceCallbacks i)
            {
                i.Wrapper().ApplyStateChangesComplete();
            });
        }

        /// <summary>
        /// Launches the removal first and only then queues OnRemoveDuplicateStarted through
        /// AsyncHelper.BeginExecute. The started broadcast therefore runs apart from this call, and
        /// nothing in this method makes it arrive before RemoveDuplicateComplete.
        /// </summary>
        public async Task<bool> RemoveDuplicates(StartupProgramEventArgs duplicate, Message message)
        {
            if (!_authenticator.IsAuthenticated(message))
            {
                return false;
            }

            try
            {

                if (_startupProgramManagement.IsBusy)
                {
                    return false;
                }

                _startupProgramManagement.RemoveDuplicate(duplicate, delegate (IAsyncResult o)
                {
                   OnRemoveDuplicateComplete();
                });

                AsyncHelper.BeginExecute(OnRemoveDuplicateStarted);

                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, ho.td.F());
            }

            return false;
        }

        protected virtual void OnRemoveDuplicateStarted()
        {
            _callbackManager.InvokeAll(delegate (IStartupProgramServiceCallbacks i)
            {
                i.Wrapper().RemoveDuplicateStarted();
            });
        }

        protected virtual void OnRemoveDuplicateComplete()
        {
            _callbackManager.InvokeAll(delegate (IStartupProgramServiceCallbacks i)
            {
                i.Wrapper().RemoveDuplicateComplete();
            });
        }
    }
}
