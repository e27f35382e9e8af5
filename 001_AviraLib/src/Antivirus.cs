using System;
using System.IO;
using System.Threading;
using Avira.SavapiNET;
using Utilizr;
using Utilizr.Async;
using Utilizr.Conversion;
using Utilizr.Info;
using Utilizr.Logging;

namespace AviraLib
{
    /// <summary>
    /// Wraps the engine with one on-access session, definition updates and the action taken on each
    /// realtime detection. Initialisation and the session are guarded by _lock.
    /// </summary>
    public class Antivirus
    {
        private const string LogCat = "antivirus";

        /// <summary>
        /// Time limit handed to RealtimeVirusFoundHandler with each detection that asks for an
        /// action.
        /// </summary>
        private const int RealtimeActionTimeLimit = 30000;

        private readonly object _lock = new object();
        private readonly bool _setWhitelist;
        private readonly bool _lowestScanSeverity;
        private readonly int _testModeDetectionThreshold;
        private readonly DefinitionsUpdater _updater = new DefinitionsUpdater();
        private uint _sdkProduct;
        private OnAccessSession _onAccess;
        private bool _enableArchiveScanning;
        private int _detections;
        /// <summary>
        /// Volatile because OnDefinitionsUpdated clears it without taking _lock.
        /// </summary>
        private volatile bool _updatingDefinitions;

        public static string AvgioDll => "avgio.dll";

        /// <summary>
        /// Overwrites any copy already in the app directory. A missing source is logged and
        /// skipped, not treated as an error.
        /// </summary>
        public static void CopyAvgioDll()
        {
            string source = Path.Combine(Savapi.SavapiSdkBinPath, AvgioDll);
            string destination = Path.Combine(AppInfo.AppDirectory, AvgioDll);
            if (!File.Exists(source))
            {
                Log.Info(LogCat, $"{source} not found, nothing to copy");
                return;
            }
            File.Copy(source, destination, true);
        }

        public static Version GetApiVersion() => Savapi.ApiVersion;

        /// <summary>
        /// Read from the persisted config rather than the engine, so it works before Initialize.
        /// </summary>
        public static DateTime GetDatabaseLastUpdateUtc() => Loadable<AntivirusConfig>.Instance.DefinitionsUpdatedUtc.ToDateTime(DateTimeKind.Utc);

        public event EventHandler OADriverError;
        public event EventHandler<UpdateFinishedEventArgs> DefinitionsUpdated;
        public event EventHandler TestModeActivated;

        public RealtimeVirusFoundHandler RealtimeVirusFoundHandler { get; set; }
        public RealtimeVirusFoundAutoHandled RealtimeVirusFoundAutoHandled { get; set; }
        public SafeFileScanCompleteHandler SafeFileScanCompleteHandler { get; set; }
        public ApcActionHandler ApcAction { get; set; }

        public NotificationFilter NotificationFilter { get; set; }

        public Quarantine Quarantine { get; } = new Quarantine();

        public bool InitialisedWithRealtimeSupport => _onAccess != null;

        public bool IsPendingEngineReload { get; private set; }

        public bool IsUpdatingDefinitions => _updatingDefinitions;

        public WaitHandle UpdatingDone => _updater.UpdatingDone;

        /// <summary>
        /// Test mode starts once the detection count reaches the threshold, and a threshold of zero
        /// or less disables it. For example, with a threshold of 3 the third detection switches it
        /// on.
        /// </summary>
        private bool IsTestMode => _testModeDetectionThreshold > 0 && _detections >= _testModeDetectionThreshold;

        private bool ApcIsAllowed { get; set; }
        public bool EnableApcScanning { get; set; }
        public bool LimitedApcScans { get; set; }
        public bool EnableVerboseLogging { get; set; }

        /// <summary>
        /// Stored even before Initialize, so the session created there picks it up. When set later,
        /// it is also pushed to the live session.
        /// </summary>
        public bool EnableArchiveScanning
        {
            get { return _enableArchiveScanning; }
            set
            {
                _enableArchiveScanning = value;
                if (_onAccess != null)
                    _onAccess.ScanArchives = value;
            }
        }

        /// <summary>
        /// Throws InvalidOperationException before Initialize. A failure from the session raises
        /// OADriverError and is then rethrown.
        /// </summary>
        public bool EnableRealtimeScanningUnsafe
        {
            get { return IsRealtimeScannerEnabled; }
            set
            {
                lock (_lock)
                {
                    if (_onAccess == null)
                        throw new InvalidOperationException("The engine is not initialised");
                    try
                    {
                        _onAccess.Enabled = value;
                    }
                    catch (Exception)
                    {
                        OADriverError?.Invoke(this, EventArgs.Empty);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Logs and swallows every exception from the unsafe setter, including the not-initialised
        /// case. OADriverError still fires for session failures.
        /// </summary>
        public bool EnableRealtimeScanningSafe
        {
            get { return IsRealtimeScannerEnabled; }
            set
            {
                try
                {
                    EnableRealtimeScanningUnsafe = value;
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex);
                }
            }
        }

        /// <summary>
        /// Reports false while uninitialised instead of throwing.
        /// </summary>
        public bool IsRealtimeScannerEnabled => _onAccess?.Enabled ?? false;

        public Antivirus(uint sdkProduct, bool setWhitelist, bool lowestScanSeverity, bool apcIsAllowed, int testModeDetectionThreshold)
        {
            _sdkProduct = sdkProduct;
            _setWhitelist = setWhitelist;
            _lowestScanSeverity = lowestScanSeverity;
            _testModeDetectionThreshold = testModeDetectionThreshold;
            ApcIsAllowed = apcIsAllowed;
            _updater.DefinitionsUpdated += (s, e) => OnDefinitionsUpdated(e);
        }

        /// <summary>
        /// The product value is only read by Initialize, so it takes effect at the next
        /// ReloadEngine. ApcIsAllowed applies from the next ScanFile.
        /// </summary>
        public void SetAPCIsAllowed(bool allow, uint product)
        {
            ApcIsAllowed = allow;
            _sdkProduct = product;
        }

        /// <summary>
        /// A second call while a session exists does nothing. The licence file must exist before
        /// the engine is initialised.
        /// </summary>
        public void Initialize()
        {
            lock (_lock)
            {
                if (_onAccess != null)
                    return;
                string licence = Path.Combine(Savapi.SavapiSdkBinPath, "licence.key");
                if (!File.Exists(licence))
                    throw new AntivirusInitLicenceDownloadException("No engine licence at " + licence);

                Savapi.Initialize(_sdkProduct, _lowestScanSeverity);
                if (_setWhitelist)
                {
                    // Records every file under the app directory, so on-access results for them
                    // are ignored while their size and times stay unchanged.
                    foreach (var file in Directory.GetFiles(AppInfo.AppDirectory, "*", SearchOption.AllDirectories))
                        OnAccessCache.Whitelist(file);
                }
                // Created after the engine is initialised, and takes the archive setting chosen
                // beforehand.
                _onAccess = new OnAccessSession { ScanArchives = _enableArchiveScanning };
                _onAccess.FileScanned += (s, result) => OnAccessFileScanned(result);
                // Clears the reload request raised by a successful definitions update.
                IsPendingEngineReload = false;
            }
        }

        public IAsyncResult BeginUninitialize()
        {
            return AsyncHelper.BeginExecute(Uninitialize);
        }

        public void EndUninitialize(IAsyncResult ar)
        {
            AsyncHelper.EndExecute(ar);
        }

        private void Uninitialize()
        {
            lock (_lock)
            {
                _onAccess?.Dispose();
                _onAccess = null;
                Savapi.Uninitialize();
            }
        }

        /// <summary>
        /// Keeps the realtime on/off state across the restart. _lock is re-entrant, so the nested
        /// Uninitialize and Initialize can take it again.
        /// </summary>
        public void ReloadEngine()
        {
            lock (_lock)
            {
                bool realtime = IsRealtimeScannerEnabled;
                Uninitialize();
                Initialize();
                // Uses the logging setter, so a driver error here is not thrown out of the reload.
                EnableRealtimeScanningSafe = realtime;
            }
        }

        /// <summary>
        /// APC is used only when the caller requests it and it is allowed.
        /// </summary>
        public FileStatusData ScanFile(string file, bool useApc)
        {
            return Savapi.ScanFile(file, _enableArchiveScanning, useApc && ApcIsAllowed);
        }

        public Version GetDatabaseVersion() => Savapi.DefinitionsVersion;

        /// <summary>
        /// Only one update runs at a time, and a call made during an update returns at once. The
        /// flag is claimed under _lock, but the update itself runs outside the lock.
        /// </summary>
        public void UpdateVirusDefinitions()
        {
            lock (_lock)
            {
                if (_updatingDefinitions)
                    return;
                _updatingDefinitions = true;
            }
            try
            {
                _updater.UpdateDefinitions();
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, "Definitions update failed");
                // A thrown update is reported as Failed here. Waiters are released, and
                // OnDefinitionsUpdated clears the busy flag so later calls can run.
                _updater.UpdatingDone.Set();
                OnDefinitionsUpdated(new UpdateFinishedEventArgs(UpdateResult.Failed));
            }
        }

        /// <summary>
        /// Only a successful update asks for an engine reload. The busy flag is cleared before
        /// subscribers run, so they can start another update.
        /// </summary>
        private void OnDefinitionsUpdated(UpdateFinishedEventArgs e)
        {
            if (e.Result == UpdateResult.Success)
                IsPendingEngineReload = true;
            _updatingDefinitions = false;
            DefinitionsUpdated?.Invoke(this, e);
        }

        internal static ScanItemFoundArgs ToFoundArgs(FileStatusData result)
        {
            return new ScanItemFoundArgs { FilePath = result.FilePath, ThreatName = result.ThreatName, ThreatType = result.ThreatType, Category = ScanItemCategory.MALWARE };
        }

        private void OnAccessFileScanned(FileStatusData result)
        {
            string file = result.FilePath;
            if (EnableVerboseLogging)
                Log.Info(LogCat, "On access: {0} {1}", file, result.ScanAnswer);
            // Files excluded by path, cache or extension are dropped before any notification.
            if (!Filter.IsScannedOnAccess(file))
                return;

            if (result.ScanAnswer == ScanStatus.Clean)
            {
                // A clean file only produces a notification when a filter is set and matches the
                // file.
                if (NotificationFilter != null && NotificationFilter.Matches(file))
                {
                    var info = new FileInfo(file);
                    SafeFileScanCompleteHandler?.Invoke(new SafeFileNotificationArgs
                    {
                        FileName = file,
                        CreationTimestamp = info.CreationTimeUtc.ToUnixTimestamp(),
                        ModifiedTimestamp = info.LastWriteTimeUtc.ToUnixTimestamp(),
                    });
                }
                return;
            }

            var args = ToFoundArgs(result);
            // Comparing before and after the increment raises TestModeActivated on the transition,
            // not on every later detection.
            bool wasTestMode = IsTestMode;
            Interlocked.Increment(ref _detections);
            if (!wasTestMode && IsTestMode)
                TestModeActivated?.Invoke(this, EventArgs.Empty);

            var handler = RealtimeVirusFoundHandler;
            // In test mode, or with no handler, the configured default action is used without
            // asking.
            bool ask = handler != null && !IsTestMode;
            var action = ask ? handler(args, RealtimeActionTimeLimit) : Loadable<AntivirusConfig>.Instance.OnAccessDefaultDetectedAction;
            // A failed action is only logged, and the auto-handled callback still runs.
            try
            {
                TakeAction(args, action);
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, "{0} on {1} failed", action, file);
            }
            if (!ask)
                RealtimeVirusFoundAutoHandled?.Invoke(args, action);
        }

        /// <summary>
        /// Actions not listed here leave the file where it is.
        /// </summary>
        private void TakeAction(ScanItemFoundArgs args, PELSAREXScanAction action)
        {
            switch (action)
            {
                case PELSAREXScanAction.Repair:
                    // The engine cannot repair this file, so it is quarantined instead.
                case PELSAREXScanAction.Quarantine:
                    Quarantine.MoveFileToQuarantine(args.FilePath, args.ThreatName, args.ThreatType, true, false);
                    break;
                case PELSAREXScanAction.Delete:
                    File.Delete(args.FilePath);
                    break;
                case PELSAREXScanAction.Whitelist:
                    OnAccessCache.Whitelist(args.FilePath);
                    break;
            }
        }
    }
}
