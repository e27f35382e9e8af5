/*
 * Hosts a duplex IPC service around one AviraLib.Antivirus engine. The engine is created lazily by
 * Initialize, which handles the licence file, the VDF check, the on-access driver, the engine
 * itself, the on-demand scanner, event hooks and a definition-update timer. Clients can toggle
 * realtime scanning, run one on-demand scan at a time, manage quarantine, exclusions and settings,
 * and receive progress and detections through _callbackManager subscribers. Three
 * ManualResetEvents coordinate the threads: _initializeDone serializes Initialize,
 * _engineReloading holds back initialization and driver installs during a full engine reload, and
 * _engineReloadingBlocker makes that reload wait for a running scan. The constructor starts two
 * endless background loops that drain queued auto-handled, APC and safe-file events to clients.
 * Most calls that change state first check the caller through _authenticator.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Avira.SavapiNET;
using AviraLib;
using CyleRia.User;
using SharedDesktop;
using SharedDesktop.UI;
using CyleRia;
using UiPath.CoreIpc;
using Utilizr;
using Utilizr.Async;
using Utilizr.Collections;
using Utilizr.Conversion;
using Utilizr.IPC;
using Utilizr.Logging;
using Utilizr.Windows;

namespace Engine.Win.ipc.Antivirus
{
    public class AntivirusService : IAntivirusService, IDuplexService, IAuthenticatedService
    {
        /// <summary>
        /// Named-pipe endpoint URI for this service, on localhost only.
        /// </summary>
        public const string ADDRESS = "net.pipe://localhost/jdiss/jdiantivirusservice";
        /// <summary>
        /// Handed to the Authenticator built in the constructor as its key.
        /// </summary>
        internal const string KEY = "<ipc-authentication-key-placeholder>";
        /// <summary>
        /// Log category prefix; Initialize appends "INITIALIZE" to it for its own entries.
        /// </summary>
        static string _logCat = "**** AVSERVICE";
        /// <summary>
        /// Static lock so that checking EnableRealtimeScanningUnsafe, flipping it and refreshing
        /// WSC state happen as one step in EnableRealtimeScanner and PauseRealtimeScanner. Being
        /// static, it is shared by every instance of the class.
        /// </summary>
        static object _realtimeEnablePauseLock = new object();
        /// <summary>
        /// Static lock held around the WSC licence update and install in InstallWSC.
        /// </summary>
        static object INSTALL_LOCK = new object();

        /// <summary>
        /// At most one of these three flags is set at a time, because the Start*Scan methods test
        /// and set them under _onDemandScanStartLock. A flag is cleared by its scan's completion
        /// callback, by a failed start, or by AbortAnyScan. The scanner's progress and found-item
        /// handlers also read these flags to choose which client callback to call.
        /// </summary>
        bool _onDemandFullScanRunning = false;
        bool _onDemandQuickScanRunning = false;
        bool _onDemandCustomScanRunning = false;
        /// <summary>
        /// Makes "is any scan running" and "mark this scan running" one atomic step, so two
        /// concurrent start requests cannot both pass the check.
        /// </summary>
        object _onDemandScanStartLock = new object();
        /// <summary>
        /// True while any of the full, quick or custom scan flags is set.
        /// </summary>
        bool OnDemandScanRunning
        {
            get
            {
                return _onDemandFullScanRunning || _onDemandQuickScanRunning || _onDemandCustomScanRunning;
            }
        }

        /// <summary>
        /// Set to true only near the end of a successful Initialize, and nothing in this class sets
        /// it back. Once true, Initialize returns at its fast path, which is why
        /// ReloadAntivirusEngine calls _antivirus.Initialize directly.
        /// </summary>
        private bool _initialized = false;

        /// <summary>
        /// Starts signalled. Initialize resets it while it runs and sets it again in its finally.
        /// ReloadAntivirusEngine and InstallWSC wait on it so they never act while initialization
        /// is underway.
        /// </summary>
        ManualResetEvent _initializeDone = new ManualResetEvent(true);

        /// <summary>
        /// Tracks client subscribers. Broadcasts use InvokeAll, while single-answer callbacks go to
        /// the last entry of Invokers.
        /// </summary>
        ServiceCallbackManager<IAntivirusServiceCallbacks> _callbackManager;
        /// <summary>
        /// Filled by SafeFileScanCompleteHandler on engine threads and drained by
        /// SafeFileNotificationHandlerThread.
        /// </summary>
        BlockingQueue<SafeFileNotificationArgs> _safeFileNotificationQueue = new BlockingQueue<SafeFileNotificationArgs>();
        /// <summary>
        /// Holds both MalwareFoundNotifyQueueItem and ApcEventNotifyQueueItem entries; each carries
        /// its own ProcessingFunc that RealtimeAutoHandledNotifyThread runs once a client is
        /// available.
        /// </summary>
        BlockingQueue<INotifyQueueItem> _autohandledQueue = new BlockingQueue<INotifyQueueItem>();
        /// <summary>
        /// Null until the first successful initialization. InitOnDemandScanner replaces it on every
        /// init and engine reload, and the old instance is disposed during a reload.
        /// </summary>
        OnDemandScanner _onDemandScanner;
        /// <summary>
        /// Created once by Initialize and reused afterwards, including across
        /// ReloadAntivirusEngine; null before the first initialization gets that far.
        /// </summary>
        AviraLib.Antivirus _antivirus;
        /// <summary>
        /// Holds the last failure from _InstallOnAccessDriver. It is cleared only after a driver
        /// install completes, and while set EnableRealtimeScanner returns it instead of enabling
        /// realtime scanning.
        /// </summary>
        AvOperationResult _cachedDriverInstallError = null;

        IntPtr _callerToken;

        /// <summary>
        /// Created in Initialize; it fires immediately and then every 30 minutes to decide whether
        /// a definition update is due.
        /// </summary>
        Timer _definitionUpdateTimer;
        /// <summary>
        /// Created lazily by the first EnableFolderWatcher call that finds the engine initialized.
        /// </summary>
        FolderWatcher _folderWatcher;
        /// <summary>
        /// Signalled except while ReloadAntivirusEngine runs. InitializeAntivirusSDK and
        /// _InstallOnAccessDriver wait on it, so neither touches the engine mid-reload.
        /// </summary>
        private readonly ManualResetEvent _engineReloading;
        /// <summary>
        /// Reset when an on-demand scan starts and set when it ends or fails to start.
        /// ReloadAntivirusEngine waits on it so the engine is not uninitialized under a running
        /// scan.
        /// </summary>
        private readonly ManualResetEvent _engineReloadingBlocker;
        /// <summary>
        /// Persistent set of "FileName ModifiedTimestamp" keys already reported to clients. If the
        /// constructor fails to create it, the exception is only logged and the field stays null.
        /// </summary>
        private PersistentDictionary<bool> _safeFileNotificationCache;
        private Authenticator<IAntivirusServiceCallbacks> _authenticator;

        /// <summary>
        /// Both reload events start signalled, so nothing blocks until a reload or a scan resets
        /// them. The two background loops are started before the persistent cache is created.
        /// </summary>
        public AntivirusService()
        {
            _authenticator = new Authenticator<IAntivirusServiceCallbacks>(KEY, _logCat, enforceCaller: true);
            _callbackManager = new ServiceCallbackManager<IAntivirusServiceCallbacks>();
            _engineReloading = new ManualResetEvent(true);
            _engineReloadingBlocker = new ManualResetEvent(true);
            // Each of these loops runs forever on its own background execution and never returns.
            AsyncHelper.BeginExecute(RealtimeAutoHandledNotifyThread);
            AsyncHelper.BeginExecute(SafeFileNotificationHandlerThread);

            try
            {
                this._safeFileNotificationCache = new PersistentDictionary<bool>("JDIAVSafeFileNotificationCache", false);
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }
        }

        /// <summary>
        /// Does no work; a completed call shows only that the service answered.
        /// </summary>
        public async Task Ping()
        {

        }

        /// <summary>
        /// Delegates entirely to the Authenticator; later calls pass the same message to
        /// IsAuthenticated to be admitted.
        /// </summary>
        public async Task<AuthResult> Authenticate(string token, UiPath.CoreIpc.Message message)
        {
            return _authenticator.Authenticate(token, message);
        }

        public async Task<bool> SetIdentity(int pid, UiPath.CoreIpc.Message message)
        {
            string path = message.GetType().GetProperty("Path", BindingFlags.Public | BindingFlags.Instance).GetValue(message) as string;
            string key = message.GetType().GetProperty("ClientKey", BindingFlags.Public | BindingFlags.Instance).GetValue(message) as string;
            string auth = message.GetType().GetProperty("Authentication", BindingFlags.Public | BindingFlags.Instance).GetValue(message) as string;
            return true;
        }

        /// <summary>
        /// Returns silently for unauthenticated callers. Otherwise it optionally wipes the
        /// installed SDK and then starts an asynchronous download whose progress, error and
        /// completion are broadcast to every subscriber. The method returns once the download has
        /// been started, not when it finishes.
        /// </summary>
        public async Task DownloadAviraSDK(bool downloadOnly, bool performDefinitionUpdate, bool wipeCurrentSdk, UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return;
            }

            try
            {
                if (wipeCurrentSdk)
                {
                    Log.Info(Constants.SCANNER_SDK_REDOWNLOAD_INITIATED_BY_USER_KEY);
                    // The wipe happens before the download starts, so a failed download leaves no
                    // SDK installed.
                    AviraSDK.WipeSDK();
                }

                AviraSDK.BeginDownloadSDK(
                    downloadOnly,
                    (progress, status) => _callbackManager.InvokeAll(p => p.Wrapper().OnSDKDownloadProgress(progress, status)),
                    (ex) => _callbackManager.InvokeAll(p => p.Wrapper().OnSDKDownloadError(ex.Message, ex.StackTrace)),
                    () =>
                    {
                        // The licence file is rewritten only after a wipe. A failure there is just
                        // logged, and OnSDKDownloadComplete is still broadcast.
                        if (wipeCurrentSdk)
                        {
                            try
                            {
                                AviraSDK.UpdateAviraLicenceFile(apc: true, readOnly: false);
                            }
                            catch (Exception e)
                            {
                                Log.Exception(_logCat, e);
                            }
                        }

                        _callbackManager.InvokeAll(p => p.Wrapper().OnSDKDownloadComplete());
                    },
                    performDefinitionUpdate: performDefinitionUpdate
                );

            }
            catch (Exception ex)
            {
                // Exceptions thrown while starting the download reach clients through the same
                // OnSDKDownloadError callback as failures raised later by the download itself.
                Log.Exception(_logCat, ex);
                _callbackManager.InvokeAll(p => p.Wrapper().OnSDKDownloadError(ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Starts a definition update through AviraSDK and forwards its progress, error and
        /// completion to all subscribers; a synchronous failure is also reported as
        /// OnAviraDefinitionsError.
        /// </summary>
        public async Task UpdateAviraDefinitions(UiPath.CoreIpc.Message message)
        {
            try
            {
                AviraSDK.UpdateAviraDefinitions(
                    (progress, status) => _callbackManager.InvokeAll(p => p.Wrapper().OnAviraDefinitionsProgress(progress, status)),
                    ex => _callbackManager.InvokeAll(p => p.Wrapper().OnAviraDefinitionsError(ex)),
                    () => _callbackManager.InvokeAll(p => p.Wrapper().OnAviraDefinitionsComplete())
                );
            }
            catch (Exception ex)
            {
                Log.Exception(_logCat, ex);
                _callbackManager.InvokeAll(p => p.Wrapper().OnAviraDefinitionsError(ex));
            }
        }

        /// <summary>
        /// Initialization runs with throwOnError set, so thrown exceptions end in Failed = true. If
        /// Initialize instead returns an error result while _antivirus is still null, the next line
        /// throws and also ends in Failed = true.
        /// </summary>
        public async Task<DefintionsInfo> GetDefinitionVersion(UiPath.CoreIpc.Message message)
        {
            var defsInfo = new DefintionsInfo();

            try
            {
                await this.InitializeAntivirusSDK(false, true, message);
                defsInfo.Version = this._antivirus.GetDatabaseVersion();
                // Static call on the engine type, so the timestamp does not come from the
                // _antivirus instance.
                defsInfo.LastUpdatedUtc = AviraLib.Antivirus.GetDatabaseLastUpdateUtc();
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
                defsInfo.Failed = true;
            }

            return defsInfo;
        }

        /// <summary>
        /// Static query; it works even before the engine is initialized.
        /// </summary>
        public async Task<Version> GetApiVersion()
        {
            return AviraLib.Antivirus.GetApiVersion();
        }

        /// <summary>
        /// Adds the caller as a subscriber. Single-answer callbacks such as detections and
        /// quarantine refresh go to the last entry of Invokers.
        /// </summary>
        public async Task RegisterForCallbacks(UiPath.CoreIpc.Message message)
        {
            _callbackManager.AddSubscriber(message);
        }

        /// <summary>
        /// Public entry point; it never rethrows and reports failures only through the returned
        /// result.
        /// </summary>
        public async Task<AvOperationResult> InitializeAntivirusSDK(bool enableRealtime, UiPath.CoreIpc.Message message)
        {
            return await InitializeAntivirusSDK(enableRealtime: enableRealtime, throwOnError: false, message: message);
        }

        /// <summary>
        /// Waits out any engine reload, then runs Initialize and returns its error as is. When
        /// enableRealtime is set and realtime is off, it hands over to EnableRealtimeScanner, whose
        /// result becomes the return value. Initialize turns its own exceptions into a failed
        /// result, so the outer catch sees only exceptions raised outside it.
        /// </summary>
        private async Task<AvOperationResult> InitializeAntivirusSDK(bool enableRealtime, bool throwOnError, UiPath.CoreIpc.Message message)
        {
            try
            {
                Log.Info(_logCat, "InitializeAntivirusSDK");

                // Returns at once unless ReloadAntivirusEngine has reset the event; in that case
                // it blocks until the reload's finally sets it again.
                _engineReloading.WaitOne();

                Log.Info(_logCat, "InitializeAntivirusSDK");

                var result = this.Initialize();
                if (result.HasError)
                {
                    Log.Info(_logCat, "InitializeAntivirusSDK failed");
                    return result;
                }
                Log.Info(_logCat, $"InitializeAntivirusSDK {result.Successful}");

                try
                {
                    // Checking first avoids re-enabling an already-active scanner.
                    // EnableRealtimeScanner checks the same message again and runs
                    // InitializeAntivirusSDK again, which returns quickly because _initialized is
                    // already true.
                    bool shouldEnable = enableRealtime && !(await IsRealtimeEnabled());
                    if (shouldEnable)
                    {
                        Log.Info(_logCat, "enabling realtime after initialize");
                        return await EnableRealtimeScanner(true, message);
                    }
                    else if (enableRealtime)
                    {
                        Log.Info(_logCat, "realtime already enabled, skipping");
                    }
                }
                catch (Exception e)
                {
                    // Failures while enabling realtime are only logged; the method still returns
                    // Success from the final line.
                    Log.Exception(_logCat, e, "InitializeAntivirusSDK");
                }
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e, "InitializeAntivirusSDK");
                if (throwOnError)
                {
                    throw;
                }

                return AvOperationResult.Failed(error: e, errorType: ErrorTypeFlag.Generic);
            }

            return AvOperationResult.Success();
        }

        /// <summary>
        /// Authenticated trigger for the in-place reload that normally follows a definition update.
        /// </summary>
        public async Task TestReloadAntivirusEngine(UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return;
            }

            ReloadAntivirusEngineForDefinitionUpdate();
        }

        /// <summary>
        /// Reloads the engine in place, without waiting on the reload events and without
        /// uninitializing. The WSC helper is stopped around the reload, and the finally always
        /// resumes it and refreshes the WSC product state, even when ReloadEngine threw.
        /// </summary>
        void ReloadAntivirusEngineForDefinitionUpdate()
        {
            try
            {
                Engine.Win.wsc.WSCHelper.StopForUpdates();
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            try
            {
                // Does nothing when the engine has not been created yet.
                _antivirus?.ReloadEngine();
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }
            finally
            {
                Engine.Win.wsc.WSCHelper.ResumeForUpdates();
                _UpdateWscState();
            }
        }

        /// <summary>
        /// Performs a full engine teardown and restart. It waits for any Initialize to finish,
        /// blocks new initializations, waits for running on-demand scans, stops realtime, the
        /// folder watcher and the scanner, uninitializes, refreshes the account and licence,
        /// reinitializes, rebuilds the on-demand scanner and restores realtime. The finally always
        /// re-signals _engineReloading so blocked callers resume even after a failure.
        /// </summary>
        void ReloadAntivirusEngine()
        {
            Log.Info(_logCat, "ReloadAntivirusEngine Started");

            try
            {
                // An engine already initialized with realtime support needs no reload. A null
                // engine gives false and the reload proceeds; the first dereference of _antivirus
                // then throws, the exception is logged, and the finally still re-signals the
                // event.
                if (_antivirus?.InitialisedWithRealtimeSupport ?? false)
                {
                    return;
                }

                Log.Info(_logCat, "Waiting for init done");
                // Ensures no Initialize is midway through configuring the engine that is about to
                // be torn down.
                this._initializeDone.WaitOne();

                Log.Info(_logCat, "Resetting blocking event");
                // Reset before waiting for scans, so any InitializeAntivirusSDK or driver install
                // that arrives now blocks until the reload ends.
                this._engineReloading.Reset();

                Log.Info(_logCat, "Waiting for no running scans");
                // Proceeds only when no on-demand scan holds the blocker; a scan's completion
                // callback or failed start sets it again.
                this._engineReloadingBlocker.WaitOne();

                Log.Info(_logCat, "No running scans, proceeding with engine reload");
                // Remembered so realtime can be turned back on after reinitialization.
                bool realtimeWasEnabled = _antivirus.EnableRealtimeScanningSafe;

                // pause realtime if enabled
                if (realtimeWasEnabled)
                {
                    // broadbastChangeFromService is false, so clients are not told about this
                    // temporary pause; the property is set through its Safe variant.
                    UnsafePauseRealtimeScanner(broadbastChangeFromService: false);
                }
                this._folderWatcher?.Stop();
                this._onDemandScanner?.Dispose();
                // Fixed 10,000 ms pause after stopping the watcher and disposing the scanner,
                // before the engine is uninitialized.
                Sleeper.Sleep(10000);
                // Begin and End are called back to back, so the uninitialize finishes before the
                // next step runs.
                _antivirus.EndUninitialize(_antivirus.BeginUninitialize());
                // The account is reloaded first so that CanUseApc, passed to SetAPCIsAllowed
                // below, reflects the current account.
                Loadable<Account>.ReloadInstance();
                try
                {
                    // A licence update failure is logged and the reload continues with the
                    // existing licence file.
                    AviraSDK.UpdateAviraLicenceFile(true, false);
                }
                catch( Exception e )
                {
                    Log.Exception(_logCat, e);
                }
                _antivirus.SetAPCIsAllowed(Loadable<Account>.Instance.CanUseApc, AviraSDK.ProductId);
                // Calls the engine directly; this.Initialize would return at its _initialized fast
                // path without reinitializing anything.
                _antivirus.Initialize();
                // Builds a new scanner in place of the disposed one and reattaches its progress
                // and found-item handlers.
                this.InitOnDemandScanner(_antivirus);

                // enable realtime if was enabled before
                if (realtimeWasEnabled)
                {
                    // Realtime is restored without a broadcast, matching the silent pause above.
                    UnsafeEnableRealtimeScanner(broadbastChangeFromService: false);
                }
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }
            finally
            {
                this._engineReloading.Set();
                Log.Info(_logCat, "ReloadAntivirusEngine Completed");
            }
        }

        /// <summary>
        /// Reloads driver state and account from disk first. Free scan trial accounts get Cancelled
        /// and no driver work is done. A driver install error is returned unchanged. After the
        /// install, the full engine reload runs; that reload logs its own exceptions, so reaching
        /// the end returns Success.
        /// </summary>
        public async Task<AvOperationResult> ReloadAntivirusSDKWithDriverInstall(UiPath.CoreIpc.Message mesage)
        {
            Loadable<DriverState>.ReloadInstance();
            Loadable<Account>.ReloadInstance();

            if (Loadable<Account>.Instance.IsFreeScanTrial)
            {
                return AvOperationResult.Cancelled();
            }

            try
            {
                AvOperationResult driverInstallResult = this._InstallOnAccessDriver();
                if (driverInstallResult.HasError)
                {
                    return driverInstallResult;
                }

                this.ReloadAntivirusEngine();
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
                return AvOperationResult.Failed(error: e, errorType: ErrorTypeFlag.Generic);
            }

            return AvOperationResult.Success();
        }

        /// <summary>
        /// Reports only the in-memory flag set by Initialize; it does not trigger initialization.
        /// </summary>
        public async Task<bool> IsAntivirusInitialised()
        {
            return _initialized;
        }

        /// <summary>
        /// Replaces the engine's notification filter. Before the engine exists the call silently
        /// does nothing, and the arrays are not kept for later.
        /// </summary>
        public async Task SetScanCompleteNotifyFilter(string[] pathFilter, string[] extensionFilter, UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return;
            }

            if (_antivirus == null)
            {
                return;
            }

            _antivirus.NotificationFilter = new NotificationFilter(pathFilter, extensionFilter);
        }

        /// <summary>
        /// The first call that finds the engine initialized creates the watcher for
        /// userDownloadsPath; later calls only toggle Enabled and ignore the path. If
        /// initialization fails, no watcher exists and the enable request is dropped.
        /// </summary>
        public async Task EnableFolderWatcher(bool enable, string userDownloadsPath, UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return;
            }

            try
            {
                if (_folderWatcher == null)
                {
                    bool initialized = (await InitializeAntivirusSDK(false, message)).Successful;

                    if (initialized)
                    {
                        _folderWatcher = new FolderWatcher(_antivirus, userDownloadsPath);
                        // Detections from the watcher are handled by DummyFileDetected, which asks
                        // the last subscriber for a decision.
                        _folderWatcher.VirusFound += (object sender, ScanItemFoundArgs args) => DummyFileDetected(args);
                    }
                }

                if (_folderWatcher != null)
                {
                    _folderWatcher.Enabled = enable;
                }
            }
            catch( Exception e )
            {
                Log.Exception(_logCat, e);
            }
        }

        /// <summary>
        /// Runs these checks in order: authentication, initialization (throwOnError set), any
        /// cached driver install error, the _initialized flag, and finally enabling under
        /// _realtimeEnablePauseLock. The WSC state is refreshed even when realtime was already on.
        /// Any exception is mapped by GetAvOperationResultFromInitialiseException.
        /// </summary>
        public async Task<AvOperationResult> EnableRealtimeScanner(bool broadcast, UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return AvOperationResult.Failed(error: Constants.SCANNER_CONTROL_NOT_ALLOWED_AV_SERVICE, errorType: ErrorTypeFlag.Generic);
            }

            try
            {
                await this.InitializeAntivirusSDK(false, true, message);
                // A cached driver failure wins over everything else, so realtime stays off until a
                // later successful install clears the field.
                if (_cachedDriverInstallError != null)
                {
                    Log.Info(_logCat, $"EnableRealtimeScanner, error: {this._cachedDriverInstallError.ErrorFlags}");
                    return _cachedDriverInstallError;
                }

                if (!_initialized)
                {
                    return AvOperationResult.Failed(error: Constants.SCANNER_FAILED_TO_INITIALIZE_KEY, errorType: ErrorTypeFlag.AntivirusEngineNotInitialised);
                }

                lock (_realtimeEnablePauseLock)
                {
                    if (!_antivirus.EnableRealtimeScanningUnsafe)
                    {
                        // allowExceptionToRaise selects the Unsafe setter, so an engine failure
                        // reaches the catch below and becomes the returned error.
                        UnsafeEnableRealtimeScanner(broadbastChangeFromService: broadcast, allowExceptionToRaise: true);
                    }

                    _UpdateWscState();
                }

                return AvOperationResult.Success();
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
                return GetAvOperationResultFromInitialiseException(e);
            }
        }

        /// <summary>
        /// Only AntivirusInitLicenceDownloadException gets its own error type
        /// (LicenceDownloadFailure); every other exception is reported as Generic.
        /// </summary>
        private AvOperationResult GetAvOperationResultFromInitialiseException(Exception ex)
        {
            if (ex is AntivirusInitLicenceDownloadException)
            {
                return AvOperationResult.Failed(error: ex, errorType: ErrorTypeFlag.LicenceDownloadFailure);
            }

            return AvOperationResult.Failed(error: ex, errorType: ErrorTypeFlag.Generic);
        }

        /// <summary>
        /// Does no locking or state checking itself. EnableRealtimeScanner calls it inside
        /// _realtimeEnablePauseLock with allowExceptionToRaise true; ReloadAntivirusEngine calls it
        /// without the lock and with the default false, which uses the Safe setter.
        /// </summary>
        void UnsafeEnableRealtimeScanner(bool broadbastChangeFromService, bool allowExceptionToRaise = false)
        {
            if (allowExceptionToRaise)
            {
                _antivirus.EnableRealtimeScanningUnsafe = true;
            }
            else
            {
                _antivirus.EnableRealtimeScanningSafe = true;
            }

            if (broadbastChangeFromService)
            {
                // Passes null as the result, so clients get only the new enabled state.
                this.BroadcastRealtimeStateChange(null);
            }
        }

        /// <summary>
        /// Unlike EnableRealtimeScanner it does not initialize; before initialization it fails with
        /// AntivirusEngineNotInitialised. A scanner already off returns Success without refreshing
        /// WSC state.
        /// </summary>
        public async Task<AvOperationResult> PauseRealtimeScanner(bool broadcast, UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return AvOperationResult.Failed(error: Constants.SCANNER_CONTROL_NOT_ALLOWED_AV_SERVICE, errorType: ErrorTypeFlag.Generic);
            }

            if (!_initialized)
            {
                return AvOperationResult.Failed(error: Constants.SCANNER_FAILED_TO_INITIALIZE_KEY, errorType: ErrorTypeFlag.AntivirusEngineNotInitialised);
            }

            try
            {
                lock (_realtimeEnablePauseLock)
                {
                    if (!_antivirus.EnableRealtimeScanningUnsafe)
                    {
                        return AvOperationResult.Success();
                    }

                    UnsafePauseRealtimeScanner(broadbastChangeFromService: broadcast, allowExceptionToRaise: true);

                    _UpdateWscState();
                }

                return AvOperationResult.Success();
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
                return AvOperationResult.Failed(error: e, errorType: ErrorTypeFlag.Generic);
            }
        }

        /// <summary>
        /// Reads IsRealtimeScannerEnabled, a different property from the EnableRealtimeScanning
        /// setters. It returns false when the engine is null or the read throws.
        /// </summary>
        public async Task<bool> IsRealtimeEnabled()
        {
            bool enabled = false;

            try
            {
                enabled = _antivirus?.IsRealtimeScannerEnabled ?? false;
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return enabled;
        }

        /// <summary>
        /// Mirror of UnsafeEnableRealtimeScanner: it does no locking or state checking, and
        /// allowExceptionToRaise picks the Unsafe setter, which lets exceptions propagate.
        /// </summary>
        void UnsafePauseRealtimeScanner(bool broadbastChangeFromService, bool allowExceptionToRaise = false)
        {
            if (allowExceptionToRaise)
            {
                _antivirus.EnableRealtimeScanningUnsafe = false;
            }
            else
            {
                _antivirus.EnableRealtimeScanningSafe = false;
            }

            if (broadbastChangeFromService)
            {
                this.BroadcastRealtimeStateChange(null);
            }
        }

        /// <summary>
        /// Reads the live engine state at broadcast time and reports false when no engine exists.
        /// Both callers in this class pass null for resultInfo.
        /// </summary>
        void BroadcastRealtimeStateChange(AvOperationResult resultInfo)
        {
            bool isRealtimeEnabled = _antivirus != null && _antivirus.EnableRealtimeScanningUnsafe;
            this._callbackManager.InvokeAll(i => i.Wrapper().BroadcastRealtimeStateFromService(isRealtimeEnabled, resultInfo));
        }

        /// <summary>
        /// Any failure, including initialization, is logged and reported as false.
        /// </summary>
        public async Task<bool> HasQuarantineItems(UiPath.CoreIpc.Message message)
        {
            bool hasItems = false;
            try
            {
                await this.InitializeAntivirusSDK(false, true, message);
                hasItems = _antivirus?.Quarantine?.GetQuarantimeItems().Any() ?? false;
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return hasItems;
        }

        /// <summary>
        /// Returns an empty array on any failure instead of throwing to the client.
        /// </summary>
        public async Task<QuarantineItem[]> GetQuarantineItems(UiPath.CoreIpc.Message message)
        {
            try
            {
                await this.InitializeAntivirusSDK(false, true, message);
                return _antivirus.Quarantine.GetQuarantimeItems().ToArray();
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return new QuarantineItem[] { };
        }

        /// <summary>
        /// Wraps the single item in a list; the list method checks authentication again.
        /// </summary>
        public async Task<bool> DeleteQuarantineItem(QuarantineItem item, UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return false;
            }

            return await DeleteQuarantineItems(new List<QuarantineItem>() { item }, message);
        }

        /// <summary>
        /// Deletes items one by one, and a failure does not stop the rest. After each item a
        /// progress callback is broadcast with fraction i/itemCount. The success passed to it is
        /// cumulative, not per item: with 4 items where the 2nd fails, the fractions are 0.25, 0.5,
        /// 0.75 and 1.0, and success reads true, false, false, false. An empty list returns true
        /// with no callbacks.
        /// </summary>
        public async Task<bool> DeleteQuarantineItems(List<QuarantineItem> items, UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return false;
            }

            bool success = true;
            try
            {
                // The initialization result is not checked; deletion goes through each item's own
                // Delete call.
                await this.InitializeAntivirusSDK(false, message);
                int i = 0;
                var itemCount = items.Count;
                foreach (var item in items)
                {
                    try
                    {
                        item.Delete();
                    }
                    catch (Exception e)
                    {
                        success = false;
                        Log.Exception(WinConstants.QUARANTINE_OPERATION_FAILURE, e, WinConstants.QUARANTINE_OPERATION_DELETE_FAILURE + item.OriginalPath);
                    }
                    finally
                    {
                        i++;
                        QuarantineProgressEventArgs e = new QuarantineProgressEventArgs(item, QuarantineProgressMode.Delete, (double)i / itemCount, success);
                        this._callbackManager.InvokeAll(p => p.Wrapper().QuarantineDeleteProgressCallback(e));
                    }
                }

                // Clients are refreshed only when at least one item lacks
                // SuppressClientGuiRefresh.
                if (items.Any(p => !p.SuppressClientGuiRefresh))
                {
                    this.OnQuarantineItemsChanged();
                }
            }
            catch (Exception e)
            {
                success = false;
                Log.Exception(WinConstants.QUARANTINE_OPERATION_FAILURE, e, WinConstants.QUARANTINE_OPERATION_FAILURE_STATUS);
            }

            return success;
        }

        /// <summary>
        /// Wraps the single item in a list; the list method checks authentication again.
        /// </summary>
        public async Task<bool> RestoreQuarantineItem(QuarantineItem item, string userDesktopPath, UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return false;
            }

            return await this.RestoreQuarantineItems(new List<QuarantineItem>() { item }, userDesktopPath, message);
        }

        /// <summary>
        /// Restores items one by one to userDesktop. Unlike delete, each progress callback carries
        /// that item's own restored flag, while the returned value is false if any item failed. The
        /// refresh callback fires unconditionally, even for an empty list.
        /// </summary>
        public async Task<bool> RestoreQuarantineItems(List<QuarantineItem> items, string userDesktop, UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return false;
            }

            bool success = true;
            try
            {
                await this.InitializeAntivirusSDK(false, message);
                int i = 0;
                var itemCount = items.Count;
                foreach (var item in items)
                {
                    bool restored = true;
                    try
                    {
                        item.Restore(userDesktop);
                    }
                    catch (Exception e)
                    {
                        success = restored = false;
                        Log.Exception(WinConstants.QUARANTINE_OPERATION_FAILURE, e, WinConstants.QUARANTINE_OPERATION_RESTORE_FAILURE + item.OriginalPath);
                    }
                    finally
                    {
                        i++;
                        QuarantineProgressEventArgs e = new QuarantineProgressEventArgs(item, QuarantineProgressMode.Restore, (double)i / itemCount, restored);
                        this._callbackManager.InvokeAll(p => p.Wrapper().QuarantineRestoreProgressCallback(e));
                    }
                }

                this.OnQuarantineItemsChanged();
            }
            catch (Exception e)
            {
                success = false;
                Log.Exception(WinConstants.QUARANTINE_OPERATION_FAILURE, e, WinConstants.QUARANTINE_OPERATION_FAILURE_STATUS);
            }

            return success;
        }

        /// <summary>
        /// Items are moved one at a time. A failed move yields null and is left out, so the result
        /// list can be shorter than files and its positions need not match the input.
        /// Unauthenticated callers get an empty list.
        /// </summary>
        public async Task<List<QuarantineResult>> MoveFilesToQuarantine(List<MoveQuarantineArgs> files, UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return new List<QuarantineResult>();
            }

            var results = new List<QuarantineResult>();
            try
            {
                await this.InitializeAntivirusSDK(false, message);
                foreach (var file in files)
                {
                    var result = this._MoveFileToQuarantine(file);
                    if (result != null)
                    {
                        results.Add(result);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            // Clients are refreshed only if something was quarantined and at least one input did
            // not ask to suppress the refresh.
            if (results.Count > 0)
            {
                if (files.Any(p => !p.SuppressClientGuiRefresh))
                {
                    this.OnQuarantineItemsChanged();
                }
            }

            return results;
        }

        /// <summary>
        /// Unauthenticated callers get a fixed QuarantineResult built here. Otherwise
        /// FirstOrDefault yields null when the move failed and no result was collected.
        /// </summary>
        public async Task<QuarantineResult> MoveFileToQuarantine(MoveQuarantineArgs file, UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return new QuarantineResult(false, null, true);
            }

            return (await MoveFilesToQuarantine(new List<MoveQuarantineArgs> { file }, message)).FirstOrDefault();
        }

        /// <summary>
        /// Converts any exception into a logged null, which MoveFilesToQuarantine then skips.
        /// </summary>
        QuarantineResult _MoveFileToQuarantine(MoveQuarantineArgs file)
        {
            try
            {
                return _antivirus.Quarantine.MoveFileToQuarantine(file.File, file.ThreatName, file.ThreatType, true, file.SuppressClientGuiRefresh);
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return null;
        }

        /// <summary>
        /// Returns null both for unauthenticated callers and for any failure.
        /// </summary>
        public async Task<QuarantineItem> CopyFileToQuarantine(string file, string threatName, string threatType, UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return null;
            }

            try
            {
                await this.InitializeAntivirusSDK(false, message);
                return _antivirus.Quarantine.CopyFileToQuarantine(file, threatName, threatType, true);
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return null;
        }

        /// <summary>
        /// Returns Success as soon as the scan has started; the final outcome arrives later through
        /// SystemScanComplete. Before starting, it blocks for up to three minutes on a definition
        /// update and marks a scan as running for the reload logic. If anything fails before the
        /// scan starts, both the flag and the blocker are restored.
        /// </summary>
        public async Task<AvOperationResult> StartSystemScan(OnDemandScanInfo scanInfo, UiPath.CoreIpc.Message message)
        {
            try
            {
                lock (_onDemandScanStartLock)
                {
                    if (this.OnDemandScanRunning)
                    {
                        // Another scan of any kind is running, so nothing is changed and the flags
                        // stay as they are.
                        return AvOperationResult.Failed(error: Constants.SCANNER_SCAN_ALREADY_RUNNING_OBJECT, errorType: ErrorTypeFlag.OnDemandScanAlreadyRunning);
                    }

                    this._onDemandFullScanRunning = true;
                }

                // 180,000 ms is three minutes. The call returns earlier when the update signals
                // UpdatingDone, and it does nothing when no engine exists yet or an update is
                // already running.
                this.CheckForDefinitionUpdates(maxWaitTime: 180000);

                Log.Info(_logCat, "System scan waiting for reload engine");
                // Resetting does not wait; it makes a later ReloadAntivirusEngine block until this
                // scan's callback or a failure path sets the blocker again.
                this._engineReloadingBlocker.Reset();

                Log.Info(_logCat, "System scan waiting for initialize done");
                // With throwOnError set, thrown exceptions go to the outer catch, while errors
                // that Initialize returns as a result are handled just below.
                var initResult = await this.InitializeAntivirusSDK(enableRealtime: false, throwOnError: true, message: message);
                if (initResult.HasError)
                {
                    this._onDemandFullScanRunning = false;
                    this._engineReloadingBlocker.Set();
                    return initResult;
                }

                Log.Info(_logCat, "System scan started");
                this._onDemandScanner.BeginFullSystemScan(scanInfo, callback: (IAsyncResult ar) =>
                {
                    // The flag is cleared before EndFullSystemScan, so it cannot stay set if End
                    // throws.
                    this._onDemandFullScanRunning = false;
                    AvOperationResult result = null;
                    try
                    {
                        this._onDemandScanner.EndFullSystemScan(ar);
                        if (this._onDemandScanner.ScanAborted)
                        {
                            Log.Info(_logCat, Constants.ON_DEMAND_SCAN_CANCELLATION_REQUEST_KEY);
                        }

                        // ScanAborted is read after End, so an aborted scan reports Cancelled
                        // rather than Success.
                        result = this._onDemandScanner.ScanAborted ? AvOperationResult.Cancelled() : AvOperationResult.Success();
                    }
                    catch (Exception e)
                    {
                        Log.Exception(_logCat, e, Constants.ON_DEMAND_SCAN_EXCEPTION_KEY);
                        result = AvOperationResult.Failed(error: e, errorType: ErrorTypeFlag.Generic);
                    }
                    finally
                    {
                        Log.Info(_logCat, "System scan complete");
                        // The blocker is set in finally, so a waiting engine reload proceeds
                        // however the scan ended.
                        this._engineReloadingBlocker.Set();
                    }

                    Log.Info(_logCat, Constants.ON_DEMAND_SCAN_COMPLETED_RESULT_CALLBACK_KEY);
                    // The broadcast is outside the try; result is assigned on both the success
                    // path and the exception path.
                    this._callbackManager.InvokeAll(i => i.Wrapper().SystemScanComplete(result));
                });

                return AvOperationResult.Success();
            }
            catch (Exception e)
            {
                // Covers exceptions before the scan starts, such as initialization throwing, and
                // restores the state set above.
                this._onDemandFullScanRunning = false;
                this._engineReloadingBlocker.Set();
                Log.Exception(_logCat, e);
                return GetAvOperationResultFromInitialiseException(e);
            }
        }

        public async Task<bool> IsRunningSystemScan()
        {
            return this._onDemandFullScanRunning;
        }

        /// <summary>
        /// Same sequence as StartSystemScan, using _onDemandQuickScanRunning and the quick-scan
        /// Begin, End and completion callbacks.
        /// </summary>
        public async Task<AvOperationResult> StartQuickScan(OnDemandScanInfo scanInfo, UiPath.CoreIpc.Message message)
        {
            try
            {
                lock (_onDemandScanStartLock)
                {
                    if (this.OnDemandScanRunning)
                    {
                        return AvOperationResult.Failed(error: Constants.SCANNER_SCAN_ALREADY_RUNNING_OBJECT, errorType: ErrorTypeFlag.OnDemandScanAlreadyRunning);
                    }

                    this._onDemandQuickScanRunning = true;
                }

                this.CheckForDefinitionUpdates(maxWaitTime: 180000);

                Log.Info(_logCat, "Quick scan waiting for reload engine");
                this._engineReloadingBlocker.Reset();

                Log.Info(_logCat, "Quick scan waiting for initialize done");
                var initResult = await this.InitializeAntivirusSDK(enableRealtime: false, throwOnError: true, message);
                if (initResult.HasError)
                {
                    this._onDemandQuickScanRunning = false;
                    this._engineReloadingBlocker.Set();
                    return initResult;
                }

                Log.Info(_logCat, "Quick scan started");
                this._onDemandScanner.BeginQuickScan(scanInfo, callback: (IAsyncResult ar) =>
                {
                    this._onDemandQuickScanRunning = false;
                    AvOperationResult result = null;
                    try
                    {
                        this._onDemandScanner.EndQuickScan(ar);
                        if (this._onDemandScanner.ScanAborted)
                        {
                            Log.Info(_logCat, Constants.QUICK_SCAN_CANCELLATION_REQUEST_KEY);
                        }

                        result = this._onDemandScanner.ScanAborted ? AvOperationResult.Cancelled() : AvOperationResult.Success();
                    }
                    catch (Exception e)
                    {
                        Log.Exception(_logCat, e, Constants.QUICK_SCAN_EXCEPTION_KEY);
                        result = AvOperationResult.Failed(error: e, errorType: ErrorTypeFlag.Generic);
                    }
                    finally
                    {
                        Log.Info(_logCat, "Quick scan complete");
                        this._engineReloadingBlocker.Set();
                    }

                    Log.Info(_logCat, Constants.QUICK_SCAN_COMPLETED_RESULT_CALLBACK);
                    this._callbackManager.InvokeAll(i => i.Wrapper().QuickScanComplete(result));
                });

                return AvOperationResult.Success();
            }
            catch (Exception e)
            {
                this._onDemandQuickScanRunning = false;
                this._engineReloadingBlocker.Set();
                Log.Exception(_logCat, e);
                return GetAvOperationResultFromInitialiseException(e);
            }
        }

        public async Task<bool> IsRunningQuickScan()
        {
            return this._onDemandQuickScanRunning;
        }

        /// <summary>
        /// Same sequence as StartSystemScan, using _onDemandCustomScanRunning and the custom-scan
        /// Begin, End and completion callbacks.
        /// </summary>
        public async Task<AvOperationResult> StartCustomScan(OnDemandScanInfo scanInfo, UiPath.CoreIpc.Message message)
        {
            try
            {
                lock (_onDemandScanStartLock)
                {
                    if (this.OnDemandScanRunning)
                    {
                        return AvOperationResult.Failed(error: Constants.SCANNER_SCAN_ALREADY_RUNNING_OBJECT, errorType: ErrorTypeFlag.OnDemandScanAlreadyRunning);
                    }

                    this._onDemandCustomScanRunning = true;
                }

                this.CheckForDefinitionUpdates(maxWaitTime: 180000);

                Log.Info(_logCat, "Custom scan waiting for reload engine");
                this._engineReloadingBlocker.Reset();

                Log.Info(_logCat, "Custom scan waiting for initialize done");
                var initResult = await this.InitializeAntivirusSDK(enableRealtime: false, throwOnError: true, message: message);
                if (initResult.HasError)
                {
                    this._onDemandCustomScanRunning = false;
                    this._engineReloadingBlocker.Set();
                    return initResult;
                }

                Log.Info(_logCat, "Custom scan started");
                this._onDemandScanner.BeginCustomScan(scanInfo, callback: (IAsyncResult ar) =>
                {
                    this._onDemandCustomScanRunning = false;
                    AvOperationResult result = null;
                    try
                    {
                        this._onDemandScanner.EndCustomScan(ar);
                        if (this._onDemandScanner.ScanAborted)
                        {
                            Log.Info(_logCat, Constants.CUSTOM_SCAN_CANCELLATION_REQUEST_KEY);
                        }

                        result = this._onDemandScanner.ScanAborted ? AvOperationResult.Cancelled() : AvOperationResult.Success();
                    }
                    catch (Exception e)
                    {
                        Log.Exception(_logCat, e, Constants.CUSTOM_SCAN_EXCEPTION_KEY);
                        result = AvOperationResult.Failed(error: e, errorType: ErrorTypeFlag.Generic);
                    }
                    finally
                    {
                        Log.Info(_logCat, "Custom scan complete");
                        this._engineReloadingBlocker.Set();
                    }

                    Log.Info(_logCat, Constants.CUSTOM_SCAN_COMPLETED_RESULT_CALLBACK_KEY);
                    this._callbackManager.InvokeAll(i => i.Wrapper().CustomScanComplete(result));
                });

                return AvOperationResult.Success();
            }
            catch (Exception e)
            {
                this._onDemandCustomScanRunning = false;
                this._engineReloadingBlocker.Set();
                Log.Exception(_logCat, e);
                return GetAvOperationResultFromInitialiseException(e);
            }
        }

        public async Task<bool> IsRunningCustomScan()
        {
            return this._onDemandCustomScanRunning;
        }

        /// <summary>
        /// Scans the single file with APC allowed. It returns true only when the result is
        /// FileStatusData whose ScanAnswer is Clean; any other result type, a threat, or an
        /// exception gives false.
        /// </summary>
        public async Task<bool> AttemptRepairScan(string file, UiPath.CoreIpc.Message message)
        {
            try
            {
                await this.InitializeAntivirusSDK(enableRealtime: false, message);
                var result = this._antivirus.ScanFile(file, useApc: true);
                return result is FileStatusData d ? d.ScanAnswer == ScanStatus.Clean : false;
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return false;
        }

        public async Task<bool> IsRunningScan()
        {
            return this.OnDemandScanRunning;
        }

        /// <summary>
        /// Asks the scanner to abort, then clears all three running flags whether or not AbortScan
        /// threw. _engineReloadingBlocker is not touched here; only the scans' own callbacks and
        /// failure paths set it.
        /// </summary>
        public async Task AbortAnyScan(UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return;
            }

            try
            {
                _onDemandScanner?.AbortScan();
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            this._onDemandQuickScanRunning = false;
            this._onDemandFullScanRunning = false;
            this._onDemandCustomScanRunning = false;
        }

        /// <summary>
        /// Toggles ScanPaused on the current scanner; before one exists, the resulting exception is
        /// logged and the call returns normally.
        /// </summary>
        public async Task PauseResumeAnyScan(bool isPaused, UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return;
            }

            try
            {
                _onDemandScanner.ScanPaused = isPaused;
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }
        }

        public async Task<bool> IsUpdatingVirusDefinitions()
        {
            return _antivirus?.IsUpdatingDefinitions ?? false;
        }

        /// <summary>
        /// maxWaitTime is 0, so the update is only started and the call returns at once.
        /// </summary>
        public async Task PerformDefinitionUpdate(UiPath.CoreIpc.Message message)
        {
            this.CheckForDefinitionUpdates();
        }

        //OD-Exclusions calls
        public async Task<bool> AddFilesOnDemandExclusions(string file, UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return false;
            }

            try
            {
                // The exclusion calls below share one shape: unauthenticated callers get false or
                // an empty result, the call is forwarded to the static AviraLib.Filter, and any
                // exception is logged and turned into false or an empty result. None of them needs
                // _antivirus to exist.
                return AviraLib.Filter.AddFileToOnDemandExclusions(file);
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return false;
        }

        public async Task<bool> AddFoldersOnDemandExclusions(string folder, UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return false;
            }

            try
            {
                return AviraLib.Filter.AddFolderToOnDemandExclusions(folder);
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return false;
        }

        public async Task<bool> RemovePathOnDemandExclusions(string path, bool isFile, UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return false;
            }

            try
            {
                return AviraLib.Filter.RemoveFromOnDemandExclusions(path, isFile);
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return false;
        }

        public async Task<IEnumerable<string>> GetOnDemandExcludedPaths(UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return new List<string>();
            }

            try
            {
                // Returns Filter's combined excluded paths; the next two methods return the file
                // and folder lists separately.
                return AviraLib.Filter.GetOnDemandExcludedPaths();
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return new List<string>();
        }

        public async Task<IEnumerable<string>> GetOnDemandExcludedFiles(UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return new List<string>();
            }

            try
            {
                return AviraLib.Filter.GetOnDemandExcludedFiles();
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return new List<string>();
        }

        public async Task<IEnumerable<string>> GetOnDemandExcludedFolders(UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return new List<string>();
            }

            try
            {
                return AviraLib.Filter.GetOnDemandExcludedFolders();
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return new List<string>();
        }

        public async Task<string[]> GetOnDemandFileExtensionsCustom(UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return new string[0];
            }

            try
            {
                return AviraLib.Filter.GetOnDemandFileExtensionsCustom();
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return new string[0];
        }

        public async Task<bool> SetOnDemandFileExtensionsCustom(string[] extensions, UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return false;
            }

            try
            {
                return AviraLib.Filter.SetOnDemandFileExtensionsCustom(extensions);
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return false;
        }

        public async Task<ScanFileExtensionSelection> GetOnDemandFileExtensionSelection(UiPath.CoreIpc.Message message)
        {
            try
            {
                // On failure it falls back to Custom.
                return Filter.GetOnDemandFileExtensionSelection();
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return ScanFileExtensionSelection.Custom;
        }

        public async Task<bool> SetOnDemandFileExtensionSelection(ScanFileExtensionSelection selection, UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return false;
            }

            try
            {
                return Filter.SetOnDemandFileExtensionSelection(selection);
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return false;
        }

        //OA-Exclusions calls
        public async Task<bool> AddFilesOnAccessExclusions(string file, UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return false;
            }

            try
            {
                // Same forward-and-log shape as the on-demand exclusion calls, applied to the
                // on-access lists.
                return AviraLib.Filter.AddFileToOnAccessExclusions(file);
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return false;
        }

        public async Task<bool> AddFoldersOnAccessExclusions(string folder, UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return false;
            }

            try
            {
                return AviraLib.Filter.AddFolderToOnAccessExclusions(folder);
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return false;
        }

        public async Task<bool> AddProcessesOnAccessExclusions(string process, UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return false;
            }

            try
            {
                return AviraLib.Filter.AddProcessToOnAccessExclusions(process);
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return false;
        }

        public async Task<bool> RemovePathOnAccessExclusions(string path, bool isFile, UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return false;
            }

            try
            {
                return AviraLib.Filter.RemoveFromOnAccessExclusions(path, isFile);
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return false;
        }

        public async Task<bool> RemoveProcessOnAccessExclusions(string process, UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return false;
            }

            try
            {
                return AviraLib.Filter.RemoveProcessOnAccessExclusions(process);
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return false;
        }

        public async Task<IEnumerable<string>> GetOnAccessExcludedPaths(UiPath.CoreIpc.Message message)
        {
            try
            {
                return AviraLib.Filter.GetOnAccessExcludedPaths();
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return new List<string>();
        }

        public async Task<IEnumerable<string>> GetOnAccessExcludedFiles(UiPath.CoreIpc.Message message)
        {
            try
            {
                // includeImplicit: true adds implicit entries to the files listed explicitly; the
                // folder query below does the same.
                return AviraLib.Filter.GetOnAccessExcludedFiles(includeImplicit: true);
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return new List<string>();
        }

        public async Task<IEnumerable<string>> GetOnAccessExcludedFolders(UiPath.CoreIpc.Message message)
        {
            try
            {
                return AviraLib.Filter.GetOnAccessExcludedFolders(includeImplicit: true);
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return new List<string>();
        }

        public async Task<IEnumerable<string>> GetOnAccessExcludedProcesses(UiPath.CoreIpc.Message message)
        {
            try
            {
                return AviraLib.Filter.GetOnAccessExcludedProcesses();
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return new List<string>();
        }

        public async Task<string[]> GetOnAccessFileExtensionsCustom(UiPath.CoreIpc.Message message)
        {
            try
            {
                return AviraLib.Filter.GetOnAccessFileExtensionsCustom();
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return new string[0];
        }

        public async Task<bool> SetOnAccessFileExtensionsCustom(string[] extensions, bool refreshScannerSelection, UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return false;
            }

            try
            {
                // refreshScannerSelection is passed through to Filter unchanged.
                return AviraLib.Filter.SetOnAccessFileExtensionsCustom(extensions, refreshScannerSelection);
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return false;
        }

        public async Task<ScanFileExtensionSelection> GetOnAccessFileExtensionSelection(UiPath.CoreIpc.Message message)
        {
            try
            {
                return Filter.GetOnAccessFileExtensionSelection();
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return ScanFileExtensionSelection.Custom;
        }

        /// <summary>
        /// Persists the action in AntivirusConfig. RealtimeVirusDetectedHandler reads this value as
        /// the action to use when no client answers in time.
        /// </summary>
        public async Task<bool> SetOnAccessDefaultDetectedAction(PELSAREXScanAction action, UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return false;
            }

            try
            {
                Log.Info(_logCat, $"Setting action to {action}");
                Loadable<AntivirusConfig>.Instance.OnAccessDefaultDetectedAction = action;
                Loadable<AntivirusConfig>.SaveInstance();

                return true;
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return false;
        }

        public async Task<PELSAREXScanAction> GetOnAccessDefaultDetectedAction(UiPath.CoreIpc.Message message)
        {
            try
            {
                return Loadable<AntivirusConfig>.Instance.OnAccessDefaultDetectedAction;
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            // Report is returned when the config cannot be read.
            return PELSAREXScanAction.Report;
        }

        public async Task<DefinitionUpdateInterval> GetDefinitionUpdateInterval(UiPath.CoreIpc.Message message)
        {
            try
            {
                // The definition timer reads this value on every 30-minute tick, so a change takes
                // effect at the next tick without restarting anything.
                return Loadable<AntivirusConfig>.Instance.DefinitionUpdateInterval;
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }

            // Every12Hours is returned when the config cannot be read.
            return DefinitionUpdateInterval.Every12Hours;
        }

        public async Task<bool> SetDefinitionUpdateInterval(DefinitionUpdateInterval interval, UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return false;
            }

            try
            {
                Loadable<AntivirusConfig>.Instance.DefinitionUpdateInterval = interval;
                Loadable<AntivirusConfig>.SaveInstance();
                return true;

            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return false;
        }

        public async Task<bool> SetOnAccessFileExtensionSelection(ScanFileExtensionSelection selection, UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return false;
            }

            try
            {
                return Filter.SetOnAccessFileExtensionSelection(selection);
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return false;
        }

        public async Task<AvOperationResult> InstallOnAccessDriver(UiPath.CoreIpc.Message message)
        {
            try
            {
                // _InstallOnAccessDriver handles its own expected exceptions; this catch maps
                // anything else to OADriverInstallFailure.
                return this._InstallOnAccessDriver();
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
                return AvOperationResult.Failed(error: e, errorType: ErrorTypeFlag.OADriverInstallFailure);
            }
        }

        /// <summary>
        /// InstallWSC waits for any running Initialize and returns false without error when the
        /// engine is not initialized.
        /// </summary>
        public async Task RegisterWSC(UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return;
            }

            try
            {
                Log.Info("Registering WSC");
                this.InstallWSC();
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }
        }

        /// <summary>
        /// Decides, from the persisted driver state and the installed driver service, whether to
        /// report a conflict, force an uninstall and reboot, accept the driver already present, or
        /// install it. Each expected failure is stored in _cachedDriverInstallError and returned.
        /// Only a completed install clears that field.
        /// </summary>
        AvOperationResult _InstallOnAccessDriver()
        {
            try
            {
                Loadable<DriverState>.ReloadInstance();
                bool driverInstalled = Loadable<DriverState>.Instance.OnAccessDriverInstalled;
                bool driverVersionUpgradeComplete = Loadable<DriverState>.Instance.ForcedUpdateCompleteV6;
                bool isOaDriverInstalled = DriverInstaller.IsDriverServiceInstalled();

                // logging checks
                Log.Info(_logCat, $"_InstallOnAccessDriver params => OnAccessDriverInstalled: {driverInstalled}, ForcedUpdateCompleteV6: {driverVersionUpgradeComplete}, IsDriverServiceInstalle: {isOaDriverInstalled}");

                // A conflict is checked only when the driver service is installed; the software
                // name found travels with the exception into the cached error.
                if (isOaDriverInstalled && ConflictingAntivirusCheck.HasAviraInstall(out var softwareName))
                {
                    Log.Info(Constants.ON_ACCESS_DRIVER_UNINSTALLATION_CONFLICT_WITH_KEY + softwareName + Constants.ON_ACCESS_DRIVER_UNINSTALLATION_CONFLICT_INFO_KEY);
                    throw new DriverConflictException(Constants.AV_HAS_INSTALL_CONFLICT_KEY);
                }

                // check if upgrade installation reboot required flags set when we shouldn't be here
                if (isOaDriverInstalled | driverInstalled && !driverVersionUpgradeComplete)
                {
                    Log.Info(_logCat, "ForcedUpdateCompleteV6 flag is false so likely old driver installed, uninstalling it");
                    DriverInstaller.UninstallOADriver(out _);
                    RebootUtil.SetDriverUninstalledFlags();
                    this.OnRebootRequired();
                    throw new DriverRebootRequiredException(Constants.REBOOT_BEFORE_DRIVER_UNINSTALL_COMPLETE_KEY);
                }

                // Both facts agree that the driver is in place, so nothing is installed and
                // Success is returned.
                if (driverInstalled && isOaDriverInstalled)
                {
                    return AvOperationResult.Success();
                }

                Log.Info(_logCat, "Driver install proceeding");
                // Waits for any full engine reload to finish before changing the driver.
                this._engineReloading.WaitOne();

                Log.Info(_logCat, "Engine reloading event done");
                // A pending reboot lock blocks the install and is reported as RebootForDrivers.
                if (RebootUtil.RebootLockExists())
                {
                    throw new DriverRebootRequiredException(Constants.REBOOT_BEFORE_DRIVER_UNINSTALL_COMPLETE_KEY);
                }

                // Holds WSCHelper.LOCK so the install does not overlap other code holding the same
                // lock.
                lock (Engine.Win.wsc.WSCHelper.LOCK)
                {
                    DriverInstaller.InstallOADriverWithRetry();
                }

                _cachedDriverInstallError = null;
                return AvOperationResult.Success();
            }
            catch (DriverInstallationException e)
            {
                // The cached error is set before telemetry, so a failure in reporting cannot lose
                // it.
                this._cachedDriverInstallError = AvOperationResult.Failed(error: e, errorType: ErrorTypeFlag.OADriverInstallFailure);
                Log.Exception(Constants.ON_ACCESS_DRIVER_INSTALLATION_FAILURE_KEY, e);

                try
                {
                    AppCenterHelper.TrackEvent(Constants.APP_CENTER_EVENT_OAINSTALL_FAILURE, new Dictionary<string, string>()
                    {
                        {  WinConstants.ANTI_VIRUS_ON_ACCESS_DRIVER_FAILURE_DATA, e.ErrorCode.ToString() }
                    });

                    string setupLog = DriverInstaller.CollectAmsSetupLogContent();
                    var raygunData = new Dictionary<string, object>
                    {
                        { Constants.ALS_DATA_KEY, setupLog},
                        { WinConstants.DATA_OADRIVER_ERROR_CODE_KEY, e.ErrorCode }
                    };

                    RaygunHelper.SendRaygunError(e, WinConstants.DATA_OADRIVER_ERROR_KEY, raygunData, new List<string> { WinConstants.DATA_ON_ACCESS_DRIVER_FAILURE_RAYGUN_TAG });
                }
                catch (Exception raygunException)
                {
                    Log.Exception(_logCat, raygunException);
                }

                // For ErrorCode exactly -1, the driver is also uninstalled and the cached error is
                // replaced by a reboot-required failure of type Generic.
                if (e.ErrorCode == -1)
                {
                    DriverInstaller.UninstallOADriver(out _);
                    RebootUtil.SetDriverUninstalledFlags();
                    this._cachedDriverInstallError = AvOperationResult.Failed(error: new DriverRebootRequiredException(Constants.REBOOT_BEFORE_DRIVER_UNINSTALL_COMPLETE_KEY), errorType: ErrorTypeFlag.Generic);
                }
            }
            catch (DriverConflictException e)
            {
                Log.Exception(Constants.ON_ACCESS_DRIVER_INSTALLATION_FAILURE_KEY, e);
                AppCenterHelper.TrackEvent(Constants.APP_CENTER_EVENT_OAINSTALL_CONFLICT, new Dictionary<string, string>()
                {
                    {  Constants.APP_CENTER_EVENT_OAINSTALL_CONFLICT_SOFTWARE, e.Software }
                });

                this._cachedDriverInstallError = AvOperationResult.Failed(error: e, errorType: ErrorTypeFlag.OADriverInstallConflictDetected, softwareName: e.Software);
            }
            catch (DriverRebootRequiredException e)
            {
                Log.Exception(_logCat, e);
                this._cachedDriverInstallError = AvOperationResult.Failed(error: e, errorType: ErrorTypeFlag.RebootForDrivers);
            }
            catch (Exception e)
            {
                Log.Exception(Constants.ON_ACCESS_DRIVER_INSTALLATION_FAILURE_KEY, e);
                AppCenterHelper.TrackEvent(Constants.APP_CENTER_EVENT_OAINSTALL_EXCEPTION, new Dictionary<string, string>()
                {
                    {  WinConstants.ANTI_VIRUS_ON_ACCESS_DRIVER_FAILURE_DATA, e.Message }
                });

                this._cachedDriverInstallError = AvOperationResult.Failed(error: e, errorType: ErrorTypeFlag.OADriverInstallFailure);
            }

            // Only the catch paths reach this line, so the cached error has just been set.
            return this._cachedDriverInstallError;
        }

        /// <summary>
        /// Initialize stops early on a reboot lock. Otherwise it serializes with other callers
        /// through _initializeDone and then, in order: refreshes the account and APC key, updates
        /// the licence, checks the VDFs, installs the driver unless this is a free scan trial,
        /// creates or updates the engine, applies settings, initializes the engine, wires the
        /// scanner and event handlers, and starts the definition timer. Exceptions become a Generic
        /// failure, and the finally always signals _initializeDone.
        /// </summary>
        AvOperationResult Initialize()
        {
            string logCat = _logCat + "INITIALIZE";
            try
            {
                Loadable<DriverState>.ReloadInstance();
                Log.Info(logCat, $"driver state OnAccessDriverInstalled => {Loadable<DriverState>.Instance.OnAccessDriverInstalled}");

                if (RebootUtil.RebootLockExists())
                {
                    Log.Info(logCat, "Reboot lock exists");
                    // The reboot path returns before _initializeDone is reset; the finally's Set
                    // then leaves it signalled as it already was.
                    RebootUtil.RequestLockFileDeleteOnReboot();
                    this.OnRebootRequired();
                    return AvOperationResult.Failed(error: Constants.SCANNER_REBOOT_REQUIRED_BEFORE_INITIALIZING_KEY, errorType: ErrorTypeFlag.RebootForEngine);
                }

                // Locking makes the wait and the reset one step among concurrent callers, so only
                // one caller gets past the reset; the others block until the finally sets the
                // event.
                lock (_initializeDone)
                {
                    Log.Info(logCat, "Waiting for initialize");
                    _initializeDone.WaitOne();
                    Log.Info(logCat, "Resetting initialize");
                    _initializeDone.Reset();
                }

                // Fast path for every call after the first success; the finally still re-signals
                // the event.
                if (_initialized)
                {
                    return AvOperationResult.Success();
                }

                Loadable<Account>.ReloadInstance();
                var canUseAPC = Loadable<Account>.Instance.CanUseApc;
                // The APC key is stored in a static on AviraLib.CustomApc, not on the engine
                // instance.
                AviraLib.CustomApc.ApiKey.Key = Loadable<Account>.Instance.ApcKey();

                // scanner requires the premium features info to not be stale, so blocking update of license dependent sdk params (e.g. AV_ENGINE_TEST_UPLOAD_LIMIT) with convert to true
                try
                {
                    AviraSDK.UpdateAviraLicenceFile(true, false);
                }
                catch (Exception e)
                {
                    Log.Exception(logCat, e);
                    // Initialization stops here, before any engine is created, with
                    // LicenceDownloadFailure.
                    return AvOperationResult.Failed(error: Constants.SCANNER_LICENCE_UPDATE_FAILURE, errorType: ErrorTypeFlag.LicenceDownloadFailure);
                }

                // ensure all files are present
                // this will throw if there are missing files
                try
                {
                    Log.Info(logCat, "ensure vdf files exist");
                    AviraSDK.EnsureVdfFilesExist();
                }
                catch (Exception e)
                {
                    Log.Exception(logCat, e);
                    // A throw from the VDF check ends initialization with MissingVdfs.
                    return AvOperationResult.Failed(error: Constants.SCANNER_ENGINE_INVALID_FOLDER_KEY, errorType: ErrorTypeFlag.MissingVdfs);
                }

                try
                {
                    // install/ensure on access driver installed
                    if (!Loadable<Account>.Instance.IsFreeScanTrial)
                    {
                        Log.Info(logCat, "Installing OA driver");
                        var oaDriverInstallResult = this._InstallOnAccessDriver();
                        // The result is only logged. A failure stays in _cachedDriverInstallError
                        // and initialization goes on, so on-demand features can work without the
                        // driver while EnableRealtimeScanner reports the error.
                        Log.Info(logCat, $"OA driver install { oaDriverInstallResult.Successful }");
                    }
                    else
                    {
                        Log.Info(logCat, Constants.SCANNER_TRIAL_INIT_NO_DRIVER_INSTALL);
                    }
                }
                catch (Exception e)
                {
                    Log.Exception(logCat, e);
                    // Rethrown to the outer catch, which returns a Generic failure.
                    throw;
                }

                try
                {
                    Loadable<Settings>.ReloadInstance();
                }
                catch (Exception e)
                {
                    // The message reads the settings instance that was held before the failed
                    // reload.
                    Log.Exception(logCat, e, $"Setting reload error, EnableVerboseLogging => {Loadable<Settings>.Instance.EnableVerboseLogging}, OnAccessScannerScanArchives => {Loadable<Settings>.Instance.OnAccessScannerScanArchives}, OnAccessScanCloudFiles => {Loadable<Settings>.Instance.OnAccessScanCloudFiles}");
                }

                if (_antivirus == null)
                {
                    Log.Info(logCat, "Instantiating new antivirus instance");

                    // The engine is created only on this first pass; every later initialization
                    // and reload reuses it.
                    _antivirus = new AviraLib.Antivirus(sdkProduct: AviraSDK.ProductId, setWhitelist: false, lowestScanSeverity: Loadable<InstallOptions>.Instance.MaxDetection, apcIsAllowed: canUseAPC, testModeDetectionThreshold: Loadable<Account>.Instance.TestModeDetectionThreshold);

                    Log.Info(logCat, "antivirus instantiation done");

                    // The handler is attached only where the engine is created, so repeated
                    // initialization does not attach it twice; a driver error uninstalls the
                    // driver and asks clients to reboot.
                    this._antivirus.OADriverError += (object sender, EventArgs args) =>
                    {
                        DriverInstaller.UninstallOADriver(out _);
                        RebootUtil.SetDriverUninstalledFlags();
                        OnRebootRequired();
                    };
                }
                else
                {
                    // An existing engine only has its APC permission refreshed from the account.
                    this._antivirus.SetAPCIsAllowed(allow: canUseAPC, product: AviraSDK.ProductId);
                }

                _antivirus.EnableArchiveScanning = Loadable<Settings>.Instance.OnAccessScannerScanArchives;
                _antivirus.EnableVerboseLogging = Loadable<Settings>.Instance.EnableVerboseLogging;
                _antivirus.EnableApcScanning = Loadable<Settings>.Instance.OnAccessScanCloudFiles;
                // The inverse of ApcMax: an account with ApcMax true gets unlimited APC scans.
                _antivirus.LimitedApcScans = !Loadable<Account>.Instance.ApcMax;

                try
                {
                    Log.Info(logCat, "Antivirus initializing");

                    _antivirus.Initialize();

                    Log.Info(logCat, "Antivirus init complete success");
                }
                catch (SavapiException e)
                {
                    Log.Exception(logCat, e);
                    // The four codes listed first lead to one engine refetch and one retry; a
                    // failure on the retry goes to the outer catch. Any other code is rethrown
                    // unchanged.
                    switch (e.Code)
                    {
                        // vdfs issues
                        case Status.FailedToOpenFile:
                        case Status.EngineNotLicensed:
                        case Status.InvalidMD5Checksum:
                        case Status.MissingSignature:
                            {
                                Log.Exception(logCat, e, Constants.SCANNER_ENGINE_REINITIALIZE_KEY);
                                AviraSDK.RefetchEngine();
                                _antivirus.Initialize();
                            }
                            break;
                        default:
                            throw;
                    }
                }
                catch (System.IO.FileNotFoundException e)
                {
                    // A missing file is handled the same way as the listed Savapi codes: one
                    // refetch, then one retry.
                    Log.Exception(logCat, e, Constants.SCANNER_ENGINE_REINITIALIZE_KEY);
                    AviraSDK.RefetchEngine();
                    _antivirus.Initialize();
                }

                Log.Info(logCat, "OD Scanner going next");
                this.InitOnDemandScanner(_antivirus);

                Log.Info(logCat, "Antivirus setting up realtime virus detected callbacks");

                // These delegates route realtime detections, auto-handled events, safe-file
                // notices and APC actions into this class's handlers and queues.
                _antivirus.RealtimeVirusFoundHandler = new RealtimeVirusFoundHandler(this.RealtimeVirusDetectedHandler);
                _antivirus.RealtimeVirusFoundAutoHandled = new RealtimeVirusFoundAutoHandled(this.RealtimeVirusFoundAutoHandled);
                _antivirus.SafeFileScanCompleteHandler = new SafeFileScanCompleteHandler(this.SafeFileScanCompleteHandler);

                _antivirus.ApcAction = new ApcActionHandler(this.ApcActionHandler);

                // After each definition update, the WSC state is refreshed, and an in-place reload
                // follows only when the engine reports one pending.
                _antivirus.DefinitionsUpdated += (object s, Avira.SavapiNET.UpdateFinishedEventArgs e) =>
                {
                    Log.Info(_logCat, Constants.SCANNER_DEFINITIONS_UPDATED_RESTART_MONITOR_KEY);

                    try
                    {
                        this._UpdateWscState();
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(_logCat, ex);
                    }

                    if (this._antivirus.IsPendingEngineReload)
                    {
                        this.ReloadAntivirusEngineForDefinitionUpdate();
                    }
                };

                _antivirus.TestModeActivated += (s, e) =>
                {
                    this.OnTestModeActivated();
                };

                // From here on, later Initialize calls take the fast path.
                this._initialized = true;

                // A dueTime of 0 runs the first check immediately; the period 30 * 60 * 1000 =
                // 1,800,000 ms is 30 minutes.
                int delayMs = 0;
                this._definitionUpdateTimer = new Timer((o) =>
                {
                    // No automatic updates run for an expired evaluation account.
                    if (Loadable<Account>.Instance.IsExpiredEvaluation)
                    {
                        return;
                    }

                    // The enum is cast to int and used as hours. For example, a value of 12 and a
                    // last update at 08:00 UTC give a target of 20:00, and the first tick at or
                    // after 20:00 starts the update, up to 30 minutes late.
                    int interval = (int)Loadable<AntivirusConfig>.Instance.DefinitionUpdateInterval;
                    DateTime dt = Loadable<AntivirusConfig>.Instance.DefinitionsUpdatedUtc.ToDateTime(DateTimeKind.Utc);
                    DateTime target = dt.AddHours(interval);

                    if (Loadable<AntivirusConfig>.Instance.DefinitionUpdateInterval == DefinitionUpdateInterval.Never)
                    {
                        // Never pushes the target to DateTime.MaxValue, so the comparison below
                        // can never be true.
                        target = DateTime.MaxValue;
                    }

                    Log.Info(_logCat, $"Last def update was {dt} interval is {interval} hours, def update check scheduled for {target}");

                    if (DateTime.UtcNow >= target)
                    {
                        Log.Info(_logCat, Constants.SCANNER_DEFINITIONS_CHECK_FOR_UPDATES_KEY);
                        // maxWaitTime 0 starts the update without blocking the timer callback.
                        this.CheckForDefinitionUpdates(maxWaitTime: 0);
                    }
                }, state: null, dueTime: delayMs, period: 30 * 60 * 1000);


                // If QuarantineMovedRebootFiles reports true, the last subscriber is told that the
                // quarantine changed.
                if (this._antivirus.Quarantine.QuarantineMovedRebootFiles())
                {
                    this.OnQuarantineItemsChanged();
                }

                Log.Info(logCat, "Antivirus init complete");
                return AvOperationResult.Success();
            }
            catch (Exception e)
            {
                Log.Exception(Constants.SCANNER_INSTANTIATE_ANTIVIRUS_EXCEPTION, e);
                return AvOperationResult.Failed(error: e, errorType: ErrorTypeFlag.Generic);
            }
            finally
            {
                this._initializeDone.Set();
            }
        }

        /// <summary>
        /// This should operate sequentially after initialize so we ensure sequential codepaths when it comes to accessing the install lock
        /// </summary>
        void _UpdateWscState()
        {
            // When InstallWSC declines, because the engine is not initialized, there is no SDK, it
            // is a trial without scans, or the install failed, the product state is left
            // untouched.
            if (!this.InstallWSC())
            {
                Log.Info(Constants.WSC_DISABLED_NOT_INSTALLED_KEY);
                return;
            }

            // `??` binds tighter than `?:`, so a null engine counts as false and gives Off.
            var state = _antivirus?.EnableRealtimeScanningSafe ?? false ? Engine.Win.wsc.WscHelperState.On : Engine.Win.wsc.WscHelperState.Off;
            Loadable<CyleRia.User.Account>.ReloadInstance();
            // An expired account overrides On or Off with Expired.
            if (Loadable<CyleRia.User.Account>.Instance.IsExpired)
            {
                state = Engine.Win.wsc.WscHelperState.Expired;
            }
            Loadable<AntivirusConfig>.ReloadInstance();
            // Exceptions from the licence update or SetProductState are not caught here and reach
            // the caller.
            AviraSDK.UpdateAviraLicenceFile(true, false);
            Engine.Win.wsc.WSCHelper.SetProductState(state, Loadable<AntivirusConfig>.Instance.UpToDate);
            try
            {
                // Only the On state makes sure the monitor service is installed and started;
                // failures there are logged.
                if (state == Engine.Win.wsc.WscHelperState.On)
                {
                    AntivirusService.InstallMonitorService();
                    Utilizr.Windows.ServiceUtil.StartWindowsService(Constants.MONITOR_SERVICE_NAME);
                }
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }
        }

        public async Task UpdateWscState(UiPath.CoreIpc.Message message)
        {
            this._UpdateWscState();
        }

        /// <summary>
        /// Does nothing when the monitor service is already registered. Otherwise it runs the
        /// registration script from the application directory; the exit code is logged and nothing
        /// else acts on it.
        /// </summary>
        static void InstallMonitorService()
        {
            try
            {
                if (Utilizr.Windows.ServiceUtil.IsInstalled(Constants.MONITOR_SERVICE_NAME))
                {
                    return;
                }

                var output = Shell.Exec(System.IO.Path.Combine(Utilizr.Info.AppInfo.AppDirectory,
                    Constants.REGISTER_SERVICES_BAT_NAME), Constants.REGISTER_SERVICES_PARAMS_INSTALL);
                Log.Info(_logCat, $"Monitor service install exit code = { output.ExitCode }");
            }
            catch ( Exception ex )
            {
                Log.Exception(_logCat, ex);
            }
        }

        public async Task StopPSVCForUpdates(UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return;
            }

            // Only stops; within this class ResumeForUpdates is called only from
            // ReloadAntivirusEngineForDefinitionUpdate.
            Engine.Win.wsc.WSCHelper.StopForUpdates();
        }

        /// <summary>
        /// Changes the live engine only and writes nothing to Settings. Before the engine exists it
        /// returns Success without doing anything.
        /// </summary>
        public async Task<AvOperationResult> SetOnAccessApcEnabled(bool enable, UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return AvOperationResult.Failed(error: Constants.SCANNER_CONTROL_NOT_ALLOWED_AV_SERVICE, errorType: ErrorTypeFlag.Generic);
            }

            if (this._antivirus == null)
            {
                return AvOperationResult.Success();
            }

            try
            {
                this._antivirus.EnableApcScanning = enable;
                return AvOperationResult.Success();
            }
            catch (Exception ex)
            {
                Log.Exception(_logCat, ex);
                return AvOperationResult.Failed(error: ex, errorType: ErrorTypeFlag.Generic);
            }
        }

        /// <summary>
        /// Refreshes the static APC key from the reloaded account; no engine instance is needed.
        /// </summary>
        public async Task RefreshApcKey(UiPath.CoreIpc.Message message)
        {
            try
            {
                Loadable<Account>.ReloadInstance();
                AviraLib.CustomApc.ApiKey.Key = Loadable<Account>.Instance.ApcKey();
            }
            catch( Exception e )
            {
                Log.Exception(_logCat, e);
            }
        }

        /// <summary>
        /// Re-derives LimitedApcScans from the reloaded account; it silently does nothing before
        /// the engine exists.
        /// </summary>
        public async Task RefreshApcMax(UiPath.CoreIpc.Message message)
        {
            if (this._antivirus == null)
            {
                return;
            }

            try
            {
                Loadable<Account>.ReloadInstance();
                this._antivirus.LimitedApcScans = !Loadable<Account>.Instance.ApcMax;
            }
            catch( Exception e )
            {
                Log.Exception(_logCat, e);
            }
        }

        /// <summary>
        /// Sets APC on the current on-demand scanner only; InitOnDemandScanner resets it from
        /// Settings whenever the scanner is rebuilt. It also refreshes LimitedApcScans on the
        /// engine.
        /// </summary>
        public async Task<AvOperationResult> SetOnDemandApcEnabled(bool enable, UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return AvOperationResult.Failed(error: Constants.SCANNER_CONTROL_NOT_ALLOWED_AV_SERVICE, errorType: ErrorTypeFlag.Generic);
            }

            if (this._onDemandScanner == null)
            {
                return AvOperationResult.Success();
            }

            try
            {
                this._onDemandScanner.EnableApcScanning = enable;
                Loadable<Account>.ReloadInstance();
                this._antivirus.LimitedApcScans = !Loadable<Account>.Instance.ApcMax;
                return AvOperationResult.Success();
            }
            catch (Exception ex)
            {
                Log.Exception(_logCat, ex);
                return AvOperationResult.Failed(error: ex, errorType: ErrorTypeFlag.Generic);
            }
        }

        /// <summary>
        /// Changes the live engine only; before the engine exists it returns Success without doing
        /// anything.
        /// </summary>
        public async Task<AvOperationResult> SetOnAccessScanArchives(bool value, UiPath.CoreIpc.Message message)
        {
            if (!this._authenticator.IsAuthenticated(message))
            {
                return AvOperationResult.Failed(error: Constants.SCANNER_CONTROL_NOT_ALLOWED_AV_SERVICE, errorType: ErrorTypeFlag.Generic);
            }

            if (this._antivirus == null)
            {
                return AvOperationResult.Success();
            }

            try
            {
                this._antivirus.EnableArchiveScanning = value;
                return AvOperationResult.Success();
            }
            catch (Exception ex)
            {
                Log.Exception(_logCat, ex);
                return AvOperationResult.Failed(error: ex, errorType: ErrorTypeFlag.Generic);
            }
        }

        /// <summary>
        /// Besides verbose logging, it also refreshes LimitedApcScans from the reloaded account.
        /// </summary>
        public async Task<AvOperationResult> SetVerboseLoggingEnabled(bool value, UiPath.CoreIpc.Message message)
        {
            if (this._antivirus == null)
            {
                return AvOperationResult.Success();
            }

            try
            {
                this._antivirus.EnableVerboseLogging = value;
                Loadable<Account>.ReloadInstance();
                this._antivirus.LimitedApcScans = !Loadable<Account>.Instance.ApcMax;
                return AvOperationResult.Success();
            }
            catch (Exception ex)
            {
                Log.Exception(_logCat, ex);
                return AvOperationResult.Failed(error: ex, errorType: ErrorTypeFlag.Generic);
            }
        }

        /// <summary>
        /// Once set, InstallWSC returns true without reinstalling; nothing in this class clears it.
        /// </summary>
        bool _wscInstallDone = false;
        bool InstallWSC()
        {
            // Blocks while Initialize is running, so the _initialized check below sees the settled
            // result.
            this._initializeDone.WaitOne();

            if (!this._initialized)
            {
                Log.Info(Constants.SCANNER_WSC_INIT_FALSE_SKIP_INSTALL_KEY);
                return false;
            }

            if (this._wscInstallDone)
            {
                Log.Info(Constants.SCANNER_WSC_ALREADY_REGISTERED_SKIPPING_INSTALL_KEY);
                return true;
            }

            if (!AviraSDK.IsSDKInstalled)
            {
                return false;
            }

            Loadable<Account>.ReloadInstance();
            Loadable<UIState>.ReloadInstance();
            // A free scan trial that has never produced scan results is not registered.
            if (Loadable<Account>.Instance.IsFreeScanTrial && !Loadable<UIState>.Instance.HasPreviousScanResults)
            {
                Log.Info(Constants.SCANNER_TRIAL_NO_SCANS_SKIP_WSC);
                return false;
            }

            lock (INSTALL_LOCK)
            {
                try
                {
                    Log.Info(Constants.SCANNER_INSTALLING_WSC_KEY);

                    AviraSDK.UpdateAviraLicenceFile(true, false);

                    // _wscInstallDone is set only after Install returns without throwing; a
                    // failure returns false and a later call tries again.
                    wsc.WSCHelper.Install();
                    this._wscInstallDone = true;
                }
                catch (Exception e)
                {
                    Log.Exception(_logCat, e);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Does nothing when there is no engine, when definitions are already updating, or when the
        /// application's own update is running. Otherwise it starts the definition update and, when
        /// maxWaitTime is positive, waits up to that many milliseconds for UpdatingDone.
        /// </summary>
        void CheckForDefinitionUpdates(int maxWaitTime = 0)
        {
            if (_antivirus == null || _antivirus.IsUpdatingDefinitions)
            {
                return;
            }

            try
            {
                Loadable<SharedDesktop.Updates>.ReloadInstance();
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e, Constants.SCANNER_UPDATES_RELOAD_FAILED_KEY);
            }

            // If the reload above failed, the flag comes from the previously loaded Updates
            // instance.
            if (Loadable<SharedDesktop.Updates>.Instance.IsUpdating)
            {
                return;
            }

            try
            {
                _antivirus.UpdateVirusDefinitions();
                if (maxWaitTime > 0)
                {
                    // The wait result is ignored, so after a timeout callers carry on while the
                    // update continues.
                    _antivirus.UpdatingDone.WaitOne(maxWaitTime, false);
                }
            }
            catch (Exception e)
            {
                Log.Exception(Constants.SCANNER_DEFINITIONS_CHECK_FOR_UPDATES_FAILED_KEY, e);
            }
        }

        /// <summary>
        /// Builds a scanner with SSEnvironment.ScanThreadCount threads. The quarantine directory,
        /// its links and the application directory are excluded from scans. The progress and
        /// found-item events are routed to client callbacks according to which scan flag is set.
        /// </summary>
        void InitOnDemandScanner(AviraLib.Antivirus antivirus)
        {
            this._onDemandScanner = new OnDemandScanner(antivirus, SSEnvironment.ScanThreadCount);

            this._onDemandScanner.ExcludedDirectories.Add(AviraLib.Quarantine.QuarantineDir);
            this._onDemandScanner.ExcludedDirectories.AddRange(AviraLib.Quarantine.QuarantineDirLinks);
            this._onDemandScanner.ExcludedDirectories.Add(Utilizr.Info.AppInfo.AppDirectory);

            this._onDemandScanner.ScannerProgress += (object sender, ScanProgressEventArgs args) =>
            {
                try
                {
                    // Flags are checked in the order quick, full, custom; if none is set, as after
                    // AbortAnyScan, the event is dropped.
                    if (this._onDemandQuickScanRunning)
                    {
                        this._callbackManager.InvokeAll(i => i.Wrapper().QuickScanProgressCallback(args));
                    }
                    else if (this._onDemandFullScanRunning)
                    {
                        this._callbackManager.InvokeAll(i => i.Wrapper().SystemScanProgressCallback(args));
                    }
                    else if (this._onDemandCustomScanRunning)
                    {
                        this._callbackManager.InvokeAll(i => i.Wrapper().CustomScanProgressCallback(args));
                    }
                }
                catch (Exception e)
                {
                    Log.Exception(_logCat, e);
                }
            };

            this._onDemandScanner.ScannerFoundItem += (object sender, ScanItemFoundArgs args) =>
            {
                try
                {
                    if (this._onDemandQuickScanRunning)
                    {
                        this._callbackManager.InvokeAll(i => i.Wrapper().QuickScanItemFound(args));
                    }
                    else if (this._onDemandFullScanRunning)
                    {
                        this._callbackManager.InvokeAll(i => i.Wrapper().SystemScanItemFound(args));
                    }
                    else if (this._onDemandCustomScanRunning)
                    {
                        this._callbackManager.InvokeAll(i => i.Wrapper().CustomScanItemFound(args));
                    }
                }
                catch (Exception e)
                {
                    Log.Exception(_logCat, e);
                }
            };

            try
            {
                Loadable<Settings>.ReloadInstance();
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e, $"Settings reload error, od cloud scan setting => { Loadable<Settings>.Instance.OnDemandScanCloudFiles }");
            }

            // Reapplied from Settings every time a scanner is built, which replaces any value set
            // through SetOnDemandApcEnabled.
            this._onDemandScanner.EnableApcScanning = Loadable<Settings>.Instance.OnDemandScanCloudFiles;
        }

        /// <summary>
        /// Used for folder-watcher detections. The default is Repair when RepairRequired is set and
        /// Report otherwise; whitelisted paths return Skip without asking anyone. If no subscriber
        /// exists, Last() throws, the exception is logged and the default is returned.
        /// </summary>
        PELSAREXScanAction DummyFileDetected(ScanItemFoundArgs args)
        {
            var scanAction = args.RepairRequired ? PELSAREXScanAction.Repair : PELSAREXScanAction.Report;

            if (OnAccessCache.IsWhitelisted(args.FilePath))
            {
                return PELSAREXScanAction.Skip;
            }

            if (Filter.IsWhitelistedOnAccessPath(args.FilePath, true))
            {
                return PELSAREXScanAction.Skip;
            }

            try
            {
                var callbackDone = new ManualResetEvent(false);
                var callbackInstance = this._callbackManager.Invokers.Last();
                AsyncHelper.BeginExecute(() =>
                {
                    try
                    {
                        scanAction = callbackInstance.Wrapper().DummyRealtimeScannerFileDetectedCallback(args, scanAction);
                    }
                    finally
                    {
                        callbackDone.Set();
                    }
                });
                // Waits with no time limit for the client's answer, unlike
                // RealtimeVirusDetectedHandler, which is bounded by timeLimit.
                callbackDone.WaitOne();
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return scanAction;
        }

        /// <summary>
        /// Notifies only the last subscriber and does not wait for it; with no subscribers, Last()
        /// throws and the exception is logged.
        /// </summary>
        void OnQuarantineItemsChanged()
        {
            try
            {
                var callbackInstance = this._callbackManager.Invokers.Last();
                AsyncHelper.BeginExecute(() =>
                {
                    callbackInstance.Wrapper().QuarantineUpdatedCallback();
                });
            }
            catch (Exception ex)
            {
                Log.Exception(_logCat, ex);
            }
        }

        /// <summary>
        /// Broadcasts TestModeActivated to every subscriber through AsyncHelper.BeginExecute with
        /// wait: true.
        /// </summary>
        void OnTestModeActivated()
        {
            try
            {
                AsyncHelper.BeginExecute(() =>
                {
                    this._callbackManager.InvokeAll(cb => cb.Wrapper().TestModeActivated());
                }, wait: true);
            }
            catch (Exception ex)
            {
                Log.Exception(_logCat, ex);
            }
        }

        /// <summary>
        /// Drains _autohandledQueue forever. Each item goes to the last subscriber. With no
        /// subscriber, the app is launched and the loop polls for a client every second; if none
        /// appears, the item is re-enqueued and the timeout is logged. Exceptions are logged and
        /// the loop continues.
        /// </summary>
        void RealtimeAutoHandledNotifyThread()
        {
            while (true)
            {
                INotifyQueueItem item = null;
                try
                {
                    item = _autohandledQueue.Dequeue();
                    if (item == null)
                    {
                        continue;
                    }

                    var callbackInstance = _callbackManager.Invokers.LastOrDefault();
                    if (callbackInstance == null)
                    {
                        // don't launch app if apc event as app will already be launched
                        if (item.NotificationType == NotifyQueueItemType.ApcEvent)
                        {
                            // An APC item is dropped, not re-queued, when no client is connected.
                            continue;
                        }

                        ServiceSideAppLauncher.LaunchAppAsync(forStartup: false, hideForPaid: false);
                    }

                    int maxWaitTime = 120000;
                    int sleepStep = 1000;
                    int sleepSoFar = 0;
                    while (callbackInstance == null)
                    {
                        // The check comes before each sleep, so the timeout fires only once
                        // sleepSoFar reaches 121,000, after about 121 seconds of polling.
                        if (sleepSoFar > maxWaitTime)
                        {
                            // Re-enqueued so a later pass retries it, which launches the app again
                            // if there is still no client.
                            _autohandledQueue.Enqueue(item);
                            throw new TimeoutException(Constants.AV_REALTIME_AUTO_NOTIFY_UI_TIMEOUT_KEY);
                        }

                        Sleeper.Sleep(sleepStep);
                        sleepSoFar += sleepStep;
                        callbackInstance = _callbackManager.Invokers.LastOrDefault();
                    }

                    // ProcessingFunc is RealtimeCallbackProcess or ApcActionProcess, bound when
                    // the item was enqueued.
                    item.ProcessingFunc(item, callbackInstance);
                }
                catch( Exception e )
                {
                    Log.Exception(_logCat, e);
                }
            }
        }

        void RealtimeCallbackProcess(INotifyQueueItem item, IAntivirusServiceCallbacks callbackInstance)
        {
            // Only RealtimeVirusFoundAutoHandled enqueues items that carry this function, so the
            // cast matches.
            var eventInfo = (MalwareFoundNotifyQueueItem)item;
            if (callbackInstance != null)
            {
                callbackInstance.Wrapper().RealtimeScannerFileAutoHandledCallback(eventInfo.Args, eventInfo.Action);
            }
        }

        /// <summary>
        /// Runs on the engine's callback and only enqueues, so the engine does not wait for the UI;
        /// the notify loop delivers the event later.
        /// </summary>
        void RealtimeVirusFoundAutoHandled(ScanItemFoundArgs args, PELSAREXScanAction action)
        {
            try
            {
                this._autohandledQueue.Enqueue(new MalwareFoundNotifyQueueItem(args, action, this.RealtimeCallbackProcess));
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }
        }

        void SafeFileScanCompleteHandler(SafeFileNotificationArgs notificationArgs)
        {
            // Only enqueues; filtering and delivery happen in SafeFileNotificationHandlerThread.
            this._safeFileNotificationQueue.Enqueue(notificationArgs);
        }

        /// <summary>
        /// In-memory record of a safe-file notice that was sent, used to suppress near-duplicates
        /// for 30 seconds.
        /// </summary>
        private class RecentFile
        {
            public string FileName;
            public int ModifiedTime;
            public DateTime Timestamp;
        }

        /// <summary>
        /// Runs forever. It drops events created before this run started, suppresses a file whose
        /// modified timestamp is within 5 of one sent in the last 30 seconds, and suppresses exact
        /// name-and-timestamp pairs already in the persistent cache. Example: a.exe sent with
        /// timestamp 1000; 1003 within 30 s is skipped; 1006 is sent; 1003 after 30 s is also sent
        /// because its key differs.
        /// </summary>
        void SafeFileNotificationHandlerThread()
        {
            var recentHandled = new List<RecentFile>();
            int runStartTimestamp = DateTime.UtcNow.ToUnixTimestamp(DateTimeKind.Utc);
            while (true)
            {
                try
                {
                    var item = this._safeFileNotificationQueue.Dequeue();
                    if (item == null)
                    {
                        // A null dequeue leads to a one-second pause before trying again.
                        Thread.Sleep(1000);
                        continue;
                    }

                    // Both values are Unix timestamps in seconds, so any event stamped before this
                    // loop started is skipped.
                    if (item.CreationTimestamp < runStartTimestamp)
                    {
                        // skip event raised for a file from a previous av service run
                        continue;
                    }

                    recentHandled = recentHandled
                        .Where(i => (DateTime.UtcNow - i.Timestamp).TotalSeconds < 30)
                        .ToList();

                    if (recentHandled.Any(i =>
                        i.FileName == item.FileName && Math.Abs(i.ModifiedTime - item.ModifiedTimestamp) < 5))
                    {
                        continue;
                    }

                    var key = $"{item.FileName} {item.ModifiedTimestamp}";
                    if (this._safeFileNotificationCache.ContainsKey(key))
                    {
                        continue;
                    }

                    // Entries are added and never removed here, so the persistent cache only
                    // grows.
                    this._safeFileNotificationCache.Add(key, true);

                    recentHandled.Add(new RecentFile
                    {
                        FileName = item.FileName,
                        ModifiedTime = item.ModifiedTimestamp,
                        Timestamp = DateTime.UtcNow
                    });

                    this._callbackManager.InvokeAll(cb => cb.Wrapper().SafeFileScanComplete(item));
                }
                catch (Exception e)
                {
                    Log.Exception(e);
                    // A two-second back-off after any failure, after which the loop resumes.
                    Sleeper.Sleep(2000);
                }
            }
        }

        void ApcActionProcess(INotifyQueueItem item, IAntivirusServiceCallbacks callbackInstance)
        {
            // Only ApcActionHandler enqueues items that carry this function, so the cast matches.
            var eventInfo = (ApcEventNotifyQueueItem)item;
            if (callbackInstance != null)
            {
                callbackInstance.Wrapper().ApcActionNotification(eventInfo.ScanData);
            }
        }

        /// <summary>
        /// Called by the engine for APC actions; it only enqueues the data for the notify loop.
        /// </summary>
        void ApcActionHandler(ApcScanData apcScanData)
        {
            try
            {
                this._autohandledQueue.Enqueue(new ApcEventNotifyQueueItem(apcScanData, this.ApcActionProcess));
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }
        }

        /// <summary>
        /// Starts from the configured default action and asks the last subscriber, waiting at most
        /// timeLimit ms. If the client answers in time, its action is returned. A timeout, a
        /// missing subscriber (Last() throws), or a client call that throws leaves the default.
        /// </summary>
        PELSAREXScanAction RealtimeVirusDetectedHandler(ScanItemFoundArgs args, int timeLimit)
        {
            var action = Loadable<AntivirusConfig>.Instance.OnAccessDefaultDetectedAction;

            try
            {
                var callbackDone = new ManualResetEvent(false);
                var callbackInstance = this._callbackManager.Invokers.Last();
                AsyncHelper.BeginExecute(() =>
                {
                    action = callbackInstance.Wrapper().RealtimeScannerFileDetectedCallback(args, timeLimit);
                    callbackDone.Set();
                });
                if (callbackDone.WaitOne(timeLimit, false))
                {
                    callbackDone.Dispose();
                }
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e);
            }

            return action;
        }

        /// <summary>
        /// Broadcasts RebootRequired to every subscriber through AsyncHelper.BeginExecute with
        /// wait: true; failures are only logged.
        /// </summary>
        void OnRebootRequired()
        {
            try
            {
                AsyncHelper.BeginExecute(() =>
                {
                    this._callbackManager.InvokeAll(cb => cb.Wrapper().RebootRequired());
                }, wait: true);
            }
            catch (Exception ex)
            {
                Log.Exception(_logCat, ex);
            }
        }
    }
}
