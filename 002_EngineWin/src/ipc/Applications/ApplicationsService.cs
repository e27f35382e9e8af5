/*
 * Exposes application scanning and uninstall tracking to other processes over named-pipe IPC. It
 * passes each request to an ApplicationsManagement instance and broadcasts that manager's progress
 * back to registered callback clients. Most requests first check the caller's Message with the
 * Authenticator, and they return false, an empty list or nothing when the check fails. StartScan
 * and SetProgramsToUninstall start work on the manager with a completion callback, then send a
 * started notice. Manager events raised during the work are forwarded to each subscriber through
 * the ServiceCallbackManager. Exceptions in request methods are logged rather than passed back to
 * the caller.
 */
using SystemToolsWindows.Applications;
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

namespace Engine.Win.ipc.Applications
{
    /// <summary>
    /// Each request carries a Message, which is used both for authentication checks and for
    /// callback registration.
    /// </summary>
    public class ApplicationsService : IApplicationsService, IDuplexService, IAuthenticatedService
    {
        /// <summary>
        /// Named-pipe endpoint for this service; being a public const, its value is compiled into
        /// any code that reads it.
        /// </summary>
        public const string ADDRESS = "net.pipe://localhost/jdiss/jdiapplicationsservice";
        private const string KEY = "<applications-service-key>";
        /// <summary>
        /// Log category used by every Log.Exception call in this class; GN() is called on each read
        /// of the property.
        /// </summary>
        public static string LogCat => GN();

        /// <summary>
        /// Single manager shared by all requests; its StopWork and IsBusy flags are the only scan
        /// state this class reads.
        /// </summary>
        ApplicationsManagement _applicationsManagement;
        /// <summary>
        /// Holds the clients added through RegisterForCallbacks; every On... method broadcasts to
        /// them with InvokeAll.
        /// </summary>
        private ServiceCallbackManager<IApplicationsServiceCallbacks> _callbackManager;
        /// <summary>
        /// Shared gate: each guarded request passes its Message to IsAuthenticated on this
        /// instance.
        /// </summary>
        private Authenticator<IApplicationsServiceCallbacks> _authenticator;

        public ApplicationsService()
        {
            _authenticator = new Authenticator<IApplicationsServiceCallbacks>(Gn(), LogCat, true);

            _callbackManager = new ServiceCallbackManager<IApplicationsServiceCallbacks>();
            _applicationsManagement = new ApplicationsManagement();
            // Each manager event is bound to a matching On... method that rebroadcasts it
            // unchanged to all subscribers.
            _applicationsManagement.ItemFound += OnItemFound;
            _applicationsManagement.ItemStartingUninstall += OnItemStartingUninstall;
            _applicationsManagement.ItemUninstalled += OnItemUninstalled;
            _applicationsManagement.UninstallWorkerStarting += OnUninstallWorkerStarting;
            _applicationsManagement.UninstallWorkerCompleting += OnUninstallWorkerCompleting;

            // Both exclusion lists are registered at construction, before any request arrives;
            // brand strings go through PsuedoWhitelistApp and AV strings through WhitelistApp.
            _applicationsManagement.PsuedoWhitelistApp(TuneUpExclusions.ExcludedBrandStrings);
            _applicationsManagement.WhitelistApp(TuneUpExclusions.ExcludedAvStrings);
        }

        /// <summary>
        /// Does no work; the completed task is the whole reply.
        /// </summary>
        public async Task Ping() { }

        /// <summary>
        /// Token checking is delegated to the same Authenticator that gates the other requests.
        /// </summary>
        public async Task<AuthResult> Authenticate(string token, Message message)
            => _authenticator.Authenticate(token, message);

        /// <summary>
        /// Adds the client behind this Message to the set that every On... broadcast reaches.
        /// </summary>
        public async Task RegisterForCallbacks(Message message) => _callbackManager.AddSubscriber(message);

        public async Task AbortScan(Message message)
        {
            if (!_authenticator.IsAuthenticated(message)) return;

            try
            {
                // Once a stop has been requested, later aborts do nothing, so this method
                // broadcasts ScanComplete at most once while StopWork stays true.
                if (_applicationsManagement.StopWork) return;
                // Busy state is read before StopWork is set. For example, with StopWork false and
                // IsBusy true, ScanComplete goes out at once; with IsBusy false, only the flag is
                // set and nothing is broadcast.
                bool wasBusy = _applicationsManagement.IsBusy;
                _applicationsManagement.StopWork = true;
                if (wasBusy)
                    OnScanComplete();
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }
        }

        /// <summary>
        /// Returns true only when the caller is authenticated, the manager is idle and
        /// StartScanning does not throw; every other path returns false.
        /// </summary>
        public async Task<bool> StartScan(string userSID, Message message)
        {
            if (!_authenticator.IsAuthenticated(message))
            {
                return false;
            }

            try
            {
                if (_applicationsManagement.IsBusy) return false;

                // The userSID is passed through unchanged; the AsyncCallback runs when the manager
                // ends the scan and broadcasts ScanComplete.
                _applicationsManagement.StartScanning(userSID, new AsyncCallback(o =>
                {
                    OnScanComplete();
                }));

                // The ScanStarted broadcast goes to AsyncHelper.BeginExecute only after
                // StartScanning has returned, so a StartScanning exception means no ScanStarted is
                // sent.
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
        /// <summary>
        /// Forwards the manager's args object as is, making one ItemFound call per subscriber.
        /// </summary>
        protected virtual void OnItemFound(object sender, ApplicationsEventArgs args)
        {
            _callbackManager.InvokeAll(p => p.Wrapper().ItemFound(args));
        }

        protected virtual void OnItemStartingUninstall(object sender, ApplicationsEventArgs args)
        {
            _callbackManager.InvokeAll(p => p.Wrapper().ItemStartingUninstall(args));
        }

        protected virtual void OnItemUninstalled(object sender, ApplicationsEventArgs args)
        {
            _callbackManager.InvokeAll(p => p.Wrapper().ItemUninstalled(args));
        }
        protected virtual void OnScanComplete()
        {
            _callbackManager.InvokeAll(p => p.Wrapper().ScanComplete());
        }

        /// <summary>
        /// Does not consult IsBusy. The list goes straight to the manager with a callback that
        /// broadcasts SetProgramsToUninstallComplete, and the started notice follows through
        /// AsyncHelper.BeginExecute.
        /// </summary>
        public async Task<bool> SetProgramsToUninstall(List<ApplicationsEventArgs> applications, Message message)
        {
            if (!_authenticator.IsAuthenticated(message))
            {
                return false;
            }

            try
            {
                _applicationsManagement.SetProgramsToUninstall(applications, new AsyncCallback(o =>
                {
                    OnSetProgramsToUninstallComplete();
                }));

                AsyncHelper.BeginExecute(new Utilizr.Async.Action(() =>
                {
                    OnSetProgramsToUninstallStarted();
                }));
                return true;
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }
            return false;
        }

        protected virtual void OnSetProgramsToUninstallStarted()
        {
            _callbackManager.InvokeAll(p => p.Wrapper().SetProgramsToUninstallStarted());
        }
        protected virtual void OnSetProgramsToUninstallComplete()
        {
            _callbackManager.InvokeAll(p => p.Wrapper().SetProgramsToUninstallComplete());
        }

        /// <summary>
        /// Both an unauthenticated caller and a throwing manager get an empty list, so callers see
        /// no error in either case.
        /// </summary>
        public async Task<IEnumerable<ApplicationsEventArgs>> GetProgramsToUninstall(Message message)
        {
            if (!_authenticator.IsAuthenticated(message))
            {
                return new List<ApplicationsEventArgs>();
            }
            // Set up before the try so that the catch path still returns a non-null list.
            IEnumerable<ApplicationsEventArgs> toReturn = new List<ApplicationsEventArgs>();
            try
            {
                toReturn = _applicationsManagement.GetProgramsToUninstall();
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }
            return toReturn;
        }

        /// <summary>
        /// The plain EventArgs carries no data, so subscribers receive a call without parameters.
        /// </summary>
        protected virtual void OnUninstallWorkerStarting(object sender, EventArgs args)
        {
            _callbackManager.InvokeAll(p => p.Wrapper().UninstallWorkerStarting());
        }

        protected virtual void OnUninstallWorkerCompleting(object sender, EventArgs args)
        {
            _callbackManager.InvokeAll(p => p.Wrapper().UninstallWorkerCompleting());
        }

        /// <summary>
        /// Hands the notice to the manager; any event the manager raises in response reaches
        /// clients through the handlers bound in the constructor.
        /// </summary>
        public async Task SendUninstallWorkerStarting(Message message)
        {
            try
            {
                 _applicationsManagement.SendUninstallWorkerStarting();
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }
        }

        /// <summary>
        /// Passes one application record to the manager; failures are logged and the task still
        /// completes normally.
        /// </summary>
        public async Task SendItemStartingUninstall(ApplicationsEventArgs application, Message message)
        {
            if (!_authenticator.IsAuthenticated(message))
            {
                return;
            }

            try
            {
                _applicationsManagement.SendItemStartingUninstall(application);
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }
        }

        public async Task SendItemUninstalled(ApplicationsEventArgs application, Message message)
        {
            if (!_authenticator.IsAuthenticated(message))
            {
                return;
            }

            try
            {
                _applicationsManagement.SendItemUninstalled(application);
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }
        }

        public async Task SendUninstallWorkerCompleting(Message message)
        {
            try
            {
                _applicationsManagement.SendUninstallWorkerCompleting();
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }
        }
        
        /// <summary>
        /// Protected virtual like the other On... methods, so a subclass can change how this notice
        /// is broadcast.
        /// </summary>
        protected virtual void OnUninstallForXpAndLowerStarted()
        {
            _callbackManager.InvokeAll(p => p.Wrapper().UninstallForXpAndLowerStarted());
        }

        protected virtual void OnUninstallForXpAndLowerCompleted()
        {
            _callbackManager.InvokeAll(p => p.Wrapper().UninstallForXpAndLowerComplete());
        }
    }
}
