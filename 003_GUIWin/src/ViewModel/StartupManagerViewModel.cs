/*
 * Runs the startup-programs scanner as one lazily created view model, shared by the standalone
 * Startup Manager screen and Smart Scan. StartScan asks an IPC service to scan startup entries for
 * the current user SID. The service reports back through callback events that feed a progress
 * estimator, two data points and RawResults; collection changes are marshalled onto the UI
 * dispatcher. ScanComplete returns ProgressState to Stopped, switches to the results view when
 * anything was found, and marks the Smart Scan segment satisfied when no enabled program remains.
 * ChangeState toggles a single entry through the same service, applying the change before the call
 * and reverting it if the call fails.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Engine.Win.ipc;
using GetText;
using GUI.Win.Model;
using GUI.Win.View;
using GUI.Win.View.SmartScan;
using GUI.Win.ViewModel.SmartScan;
using GUI.Win.Controls;
using GUI.Win.Notifications.LightBox.Marketing;
using GUI.Win.Util;
using SharedDesktop.Model;
using SystemToolsWindows.StartupItems;
using Utilizr;
using Branding.Desktop;
using Engine.Win.ipc.StartupPrograms;
using static Engine.Win.SSApp;
using CyleRia;
using CyleRia.User;
using Utilizr.Logging;
using Utilizr.Util;
using Utilizr.WPF.Util;
using Garleria.WPF;
using Garleria.WPF.Util;

namespace GUI.Win.ViewModel
{
    /// <summary>
    /// The private constructor makes Instance the only way to get this object, so every interface
    /// it implements is served by that one shared state.
    /// </summary>
    public class StartupManagerViewModel : ParentViewModel, INavigationProvider, IScanIntroViewModel, IScanProgressViewModel, ISmartScanServiceScannerViewModel, ISmartScanScannerViewModel, IRestrictedViewModel
    {
        /// <summary>
        /// Created on the first read of Instance and kept afterwards.
        /// </summary>
        private static StartupManagerViewModel _instance;
        private double _progressPercent;
        private OperationControlState _progressState;
        private string _progressCurrentObject;
        /// <summary>
        /// Holds one wrapper per found startup entry; after construction it is only changed in
        /// place (Add, Remove, Clear) on the UI dispatcher.
        /// </summary>
        private ObservableCollection<StartupProgramWrapper> _rawResults;
        private bool _hasScanned;
        /// <summary>
        /// Set true only when a scan completes while SmartScanViewModel reports it is scanning.
        /// </summary>
        private bool _hasScannedAsSegmentInCurrentSmartScan;
        /// <summary>
        /// Set true when a completed scan leaves no enabled entry, or when disabling an entry
        /// succeeds.
        /// </summary>
        private bool _isSmartScanSegmentSatisfied;
        /// <summary>
        /// Cleared at every StartScan; ShowFreeOrTrialEditionNag shows nothing unless this is true.
        /// </summary>
        private bool _cleaningViaSmartScanResults;

        /// <summary>
        /// Uses a single estimator segment sized 20000; its PercentChanged event is relayed into
        /// ProgressPercent.
        /// </summary>
        private readonly SSProgressEstimator _progressEstimator;
        /// <summary>
        /// The Scanned total is copied from the service's count, while the Found total is counted
        /// locally in ItemFound.
        /// </summary>
        private readonly DataPointInfo _scannedDataPoint;
        private readonly DataPointInfo _foundDataPoint;
        /// <summary>
        /// The views are built only on first use, with this instance as DataContext, and are
        /// swapped in and out through NavItemVm.View.
        /// </summary>
        private readonly LazyUI _guiScan;
        private readonly LazyUI _guiResults;

        public event EventHandler ScanCompleted;

        public event EventHandler<PercentEventArgs> ProgressPercentChanged;
        public event EventHandler<SmartScanEventArgs> SmartScanError;

        public event EventHandler ServiceFaulted;

        public static StartupManagerViewModel Instance
        {
            get {return _instance ?? (_instance = new StartupManagerViewModel());}
        }

        //INavigationProvider Interface
        public NavigationItemViewModel NavItemVm { get; }

        public bool AllowedOnFree
        {
            // Free accounts may use the screen until the account's free scan grace period has
            // expired.
            get { return !(Utilizr.Loadable<CyleRia.User.Account>.Instance.FreeScanGracePeriodExpired); }
        }

        public bool AllowedOnExpiredTrial { get; }

        //IScanIntroViewModel Interface
        public ICommand ScanIntroScanCommand { get; }

        //IScanProgressViewModel Interface
        public ICommand ScanProgressPauseCommand { get; } // No pause function for now
        public ICommand ScanProgressResumeCommand { get; } // No pause function for now
        public ICommand ScanProgressStopCommand { get; }
        public ICommand ScanProgressShowIntroCommand { get; }
        public ObservableCollection<DataPointInfo> ScanProgressDataPoints { get; }
        public bool ShowScanProgressControls { get; }

        public double ProgressPercent
        {
            get { return _progressPercent; }
            // The setter raises change notification and ProgressPercentChanged even when the value
            // is unchanged, so each estimator tick reaches outside listeners.
            set
            {
                _progressPercent = value;
                OnPropertyChanged("ProgressPercent");
                OnProgressPercentChanged(value);
            }
        }

        public OperationControlState ProgressState
        {
            get { return _progressState; }
            set { SetField(ref _progressState, value, "ProgressState"); }
        }

        public string ProgressCurrentObject
        {
            get { return _progressCurrentObject; }
            set { SetField(ref _progressCurrentObject, value, "ProgressCurrentObject");  }
        }

        //ISmartScanServiceScanViewModel Interface
        public ObservableCollection<StartupProgramWrapper> RawResults
        {
            get { return _rawResults; }
            set 
            { 
                if (Equals(RawResults, value)) return; // Costly
                _rawResults = value;
                // Raises the properties computed from RawResults so that bindings on them refresh
                // along with the collection.
                OnPropertyChanged("RawResults");
                OnPropertyChanged("HasIssues");
                OnPropertyChanged("HasScannedAndFoundIssues");
                OnPropertyChanged("HasScannedAndFoundNoIssues");
                OnPropertyChanged("StartupProgramsCurrentlyEnabled");
            }
        }

        public bool HasScanned
        {
            get { return _hasScanned; }
            set
            {
                if (_hasScanned == value) return;
                _hasScanned = value;
                // RawResults and the HasIssues family are raised here because the derived
                // properties combine HasScanned with the collection.
                OnPropertyChanged("RawResults");
                OnPropertyChanged("HasIssues");
                OnPropertyChanged("HasScannedAndFoundIssues");
                OnPropertyChanged("HasScannedAndFoundNoIssues");
                OnPropertyChanged("HasScanned");
            }
        }

        /// <summary>
        /// Counts every wrapper, enabled or not. For example, a scan that finds three entries that
        /// are all disabled gives HasIssues true and shows the results view, yet ScanComplete still
        /// reports the segment as satisfied.
        /// </summary>
        public bool HasIssues => RawResults.Any();
        public bool HasScannedAndFoundIssues => HasScanned && HasIssues;
        public bool HasScannedAndFoundNoIssues => HasScanned && !HasIssues;

        public bool HasScannedAsSegmentInCurrentSmartScan
        {
            get { return _hasScannedAsSegmentInCurrentSmartScan; }
            set
            {
                if (_hasScannedAsSegmentInCurrentSmartScan == value) return;
                _hasScannedAsSegmentInCurrentSmartScan = value;

                OnPropertyChanged("HasScannedAsSegmentInCurrentSmartScan");
            }
        }

        public bool IsSmartScanSegmentSatisfied
        {
            get { return _isSmartScanSegmentSatisfied; }
            set
            {
                if (_isSmartScanSegmentSatisfied == value) return;
                _isSmartScanSegmentSatisfied = value;
                OnPropertyChanged("IsSmartScanSegmentSatisfied");
            }
        }

        public string ScannerKeyName { get { return ApplicationConstants.KeyStartupPrograms; } }
        public HealthStatus HealthStatus { get; }

        public bool CleaningViaSmartScanResults
        {
            get { return _cleaningViaSmartScanResults; }
            set
            {
                if (_cleaningViaSmartScanResults == value) return;
                _cleaningViaSmartScanResults = value;
                OnPropertyChanged("CleaningViaSmartScanResults");
            }
        }

        #region Mixpanel

        /// <summary>
        /// Counts only enabled entries and falls back to 0 when RawResults is null; for example,
        /// with five found and two enabled it returns 2.
        /// </summary>
        public int StartupProgramsCurrentlyEnabled => RawResults?.Count(p => p.StartupProgram.IsEnabled) ?? 0;

        #endregion

        //Discrete UI Strings
        public ITranslatable ScanIntroTitle { get; } = L._i("Startup Manager");
        public ITranslatable ScanIntroText { get; } = L._i("Scan to find programs that start automatically with Windows®.");
        public ITranslatable ScanIntroButtonText { get; } = L._i("Scan");
        public string ScanIntroGhostIcon { get; } = "icon_startup_ghost.png";
        public string ProgressCircleIcon { get; } = "icon_startup_manager.png";
        public ITranslatable ScanProgressTitle { get; } = L._i("Scanning");
        public ITranslatable ScanProgressNoIssuesTitle { get; } = L._i("Scan Complete");
        public ITranslatable ScanProgressNoIssuesText { get; } = L._i("No Startup Programs found.");
        public ITranslatable ScanProgressCurrentLabel { get; } = L._i("Startup Item");
        public ITranslatable NoResultsButtonText { get; } = L._i("Rescan");
        public ITranslatable ResultsHelpTooltip { get; } = L._i("For more information on how to manage programs launched at start up go to our FAQ");
        public ITranslatable ResultsHeaderText { get; } = L._i("Startup Programs:");
        public ITranslatable AppColumnHeaderText { get; } = L._i("Application");
        public ITranslatable PublisherColumnHeaderText { get; } = L._i("Publisher");
        public ITranslatable EnabledColumnHeaderText { get; } = L._i("Active");
        public ITranslatable RescanButtonText { get; } = L._i("Scan again");

        public bool ScanProgressControlsEnabled { get; } = true;
        public bool AllowedOnTrial { get; } = true;

        private StartupManagerViewModel() : base()
        {
            // Registers this screen under the startup-programs key in the Tuneup category, which
            // is the same key used by ScannerKeyName, the paywall and the nag.
            NavItemVm = new NavigationItemViewModel(ApplicationConstants.KeyStartupPrograms,
                L._i("Startup Manager"),
                L._i("Remove unnecessary programs from launching when you start Windows® and stay optimized."),
                NavCategory.Tuneup, false, "startup_manager_hero.png");

            _guiScan = new LazyUI(() => new StartupManager() {DataContext = this});
            _guiResults = new LazyUI(() => new StartupManagerResults() { DataContext = this });

            // The scan or intro view is the starting view; ScanComplete switches to the results
            // view.
            NavItemVm.View = _guiScan;

            ScanIntroScanCommand = new RelayCommand(StartScan);
            ScanProgressStopCommand = new RelayCommand(StopScan);

            // Going back to the intro only clears results and flags; it does not stop a running
            // scan or change ProgressState.
            ScanProgressShowIntroCommand = new RelayCommand(obj =>
            {
                ResetValues();
            });
            RawResults = new ObservableCollection<StartupProgramWrapper>();
            // The collection is mutated in place rather than replaced, so the setter's
            // notifications would never fire for these changes; this handler keeps HasIssues and
            // the enabled count current.
            RawResults.CollectionChanged += (s, e) =>
            {
                OnPropertyChanged("HasIssues", "StartupProgramsCurrentlyEnabled");
            };

            _progressEstimator = new SSProgressEstimator(new ProgressEstimatorSegment(20000L));
            _progressEstimator.PercentChanged += (s, e) => { ProgressPercent = _progressEstimator.Percent; };
            _scannedDataPoint = new DataPointInfo(L._i("Scanned"), null);
            _foundDataPoint = new DataPointInfo(L._i("Found"), null);

            ScanProgressDataPoints = new ObservableCollection<DataPointInfo>(); /* See InitText() */

            // These handlers are attached once and stay attached for the life of the singleton;
            // every scan's callbacks arrive through them.
            StartupProgramsServiceCallbacks.Instance.StartupProgramsScanStarted += ScanStarted;
            StartupProgramsServiceCallbacks.Instance.StartupProgramsLocationScanning += LocationScanning;
            StartupProgramsServiceCallbacks.Instance.StartupProgramsItemFound += ItemFound;
            StartupProgramsServiceCallbacks.Instance.StartupProgramsScanComplete += ScanComplete;

            // If the service drops during a scan, ScanComplete is called directly so that
            // ProgressState returns to Stopped; otherwise StartScan would keep returning early.
            StartupProgramsServiceCallbacks.Instance.Disconnected += (sender, args) =>
            {
                OnServiceFaulted();
                if (ProgressState != OperationControlState.Stopped)
                {
                    ScanComplete(this, EventArgs.Empty);
                }
            };

            // On logout any scan is stopped and the screen goes back to the scan view, so the
            // results are not left on show.
            AppState.LoggedOut += (sender, args) =>
            {
                StopScan();
                SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () => NavItemVm.View = _guiScan);
            };

            // Text is re-announced whenever the locale changes, and once now so the data points
            // are populated.
            L.LocaleChanged += (sender, args) => InitText();
            InitText();
        }

        /// <summary>
        /// Raises change notification for the translatable strings so bindings re-read their
        /// current translation. It then rebuilds the data-point list on the dispatcher with the
        /// same two instances, so their totals survive a locale change.
        /// </summary>
        private void InitText()
        {
            OnPropertyChanged("ScanIntroTitle",
                "ScanIntroText",
                "ScanIntroButtonText",
                "ScanIntroGhostIcon",
                "ProgressCircleIcon",
                "ScanProgressTitle",
                "ScanProgressNoIssuesTitle",
                "ScanProgressNoIssuesText",
                "ScanProgressCurrentLabel",
                "NoResultsButtonText",
                "ResultsHeaderText",
                "AppColumnHeaderText",
                "PublisherColumnHeaderText",
                "RescanButtonText");
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
            {
                ScanProgressDataPoints.Clear();
                ScanProgressDataPoints.Add(_scannedDataPoint);
                ScanProgressDataPoints.Add(_foundDataPoint);
            });
        }

        /// <summary>
        /// A Smart Scan segment starts exactly like an individual scan, with no parameter.
        /// </summary>
        public void StartScanAsSmartScanSegment()
        {
            StartScan();
        }

        /// <summary>
        /// The lock makes the Stopped check and the switch to Started one step, so only one of two
        /// overlapping callers starts a scan and the other returns. The IPC call is asynchronous:
        /// the first delegate runs Scan for the current user SID, and the second ends the call.
        /// </summary>
        public void StartScan(object parameter = null)
        {
            lock (this)
            {
                //Reset
                if (ProgressState != OperationControlState.Stopped)
                {
                    return; //Return Premature Invokation Of Scan
                }
                ResetValues();
                // An individual scan is not cleaning via Smart Scan results, so the free or trial
                // nag stays off until something sets this again.
                CleaningViaSmartScanResults = false;
                ProgressState = OperationControlState.Started;
                // An individual scan even  while a smart scan result view is showing should dismiss 
                //(simulate clicking "rescan" instead of a dismiss button). This call handles that.
                ProtectionStatusViewModel.Instance.SmartScanDismissResultsForIndividualScan();
            }
            // The view switch runs outside the lock on the UI dispatcher, so a results view left
            // from an earlier scan is replaced by the progress view.
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () => NavItemVm.View = _guiScan);
            try
            {
                IpcClients.Invoke<IStartupProgramService>(
                        s => s.Wrapper().Scan(UserEnvironment.UserSID),
                        ar =>
                        {
                            try
                            {
                                IpcClients.EndInvoke(ar);
                            }
                            catch (Exception e)
                            {
                                Log.Exception(LogCat, e, "Caught exception while trying to close proxy for service callbacks");
                                // The scan never started, so a new one is allowed.
                                ProgressState = OperationControlState.Stopped;
                            }
                        });
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
                // A synchronous failure to start the IPC call also returns the state to Stopped so
                // that another scan can be attempted.
                ProgressState = OperationControlState.Stopped;
            }
        }

        public void StopScan(object parameter = null)
        {
            // Tells the service to stop, then clears local results and progress, and finally
            // allows a new StartScan by setting Stopped.
            IpcClients.StopStartupProgramsScan();
            ResetValues();
            ProgressState = OperationControlState.Stopped;
        }

        public void ResetValues()
        {
            // ProgressState is left unchanged here; callers such as StartScan and StopScan set it
            // themselves.
            HasScanned = false;
            HasScannedAsSegmentInCurrentSmartScan = false;
            IsSmartScanSegmentSatisfied = false;
            ProgressPercent = 0;
            ProgressCurrentObject = null;
            DataPointInfoEx.ClearTotals(ScanProgressDataPoints);
            // Clearing runs on the dispatcher because RawResults is bound to the UI and raises
            // CollectionChanged.
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, RawResults.Clear);
        }

        private void ScanStarted(object sender, EventArgs e)
        {
            // The estimator starts on the service's signal, not when StartScan is called, so time
            // spent connecting does not count as progress.
            _progressEstimator.Start();
        }

        private void LocationScanning(object sender, StartupProgramLocationScanningEventArgs e)
        {
            ProgressCurrentObject = e.Location;
            // Assigned rather than incremented, because the event carries the service's own
            // scanned count.
            _scannedDataPoint.Total = e.Scanned;
        }

        private void ItemFound(object sender, StartupProgramEventArgs e)
        {
            // All list changes happen on the dispatcher, so each found item is handled there as a
            // whole.
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
            {
                // Check to see if there's another item that conflicts
                try
                {
                    // An equal entry already in the list is replaced rather than duplicated, and
                    // Found is counted only for new entries. For example, entry A arriving twice
                    // gives Found 1 and a list holding only the newer wrapper. SingleOrDefault
                    // throws when more than one match exists; the catch logs it, and the item is
                    // still added below.
                    StartupProgramWrapper conflictproxy =
                        RawResults.SingleOrDefault(p => p.StartupProgram.Equals(e));
                    if (conflictproxy != null)
                        RawResults.Remove(conflictproxy);
                    else
                        _foundDataPoint.Total++;

                    // Loads the entry's icon from its path, passing the placeholder image as the
                    // fallback.
                    e.IconData = IconExtractor.GetInstallerIcon(e.IconDataPath,
                        ResourceHelper.GetImageUri("placeholder.png"));
                }
                catch (Exception exception)
                {
                    Log.Exception(LogCat, exception);
                }

                ProgressPercent = _progressEstimator.Percent;

                // The wrapper's toggle callback calls ChangeState with no restricted or complete
                // action and outside batch mode, then returns false.
                RawResults.Add(new StartupProgramWrapper(e, startupProgram =>
                {
                    ChangeState(startupProgram, null, null, false);
                    return false;
                }));
            });
        }

        private void ScanComplete(object sender, EventArgs e)
        {
            try
            {
                // Finishes the estimator with its end animation before the flags change.
                _progressEstimator.FinishedWithAnimation();

                HasScanned = true;
                ProgressState = OperationControlState.Stopped;
                if (SmartScanViewModel.Instance.IsScanning)
                {
                    HasScannedAsSegmentInCurrentSmartScan = true;
                }
                SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                {
                    // Runs on the dispatcher after ItemFound's queued additions, so the check sees
                    // the full results.
                    if (HasScannedAndFoundIssues)
                    {
                        NavItemVm.View = _guiResults;
                    }
                    else if (HasScannedAndFoundNoIssues && SmartScanViewModel.Instance.IsScanning)
                    {
                        // Hide the "no issues found during smart scan" screen
                        HasScanned = false;
                    }
                    // An empty list also passes this check, so a scan that finds nothing satisfies
                    // the segment.
                    if (!RawResults.Any(p => p.StartupProgram.IsEnabled))
                    {
                        IsSmartScanSegmentSatisfied = true;
                        SmartScanViewModel.OnSegmentSatisfied();
                    }
                });

                // ScanCompleted is raised even when no Smart Scan is running.
                OnScanCompleted();
            }
            catch (Exception exception)
            {
                Log.Exception(LogCat, exception);
            }
        }

        /// <summary>
        /// Toggles one entry, updating it first and reverting it if the service call does not
        /// succeed. The restriction check applies only when disabling (newState false), so enabling
        /// is always attempted. For example, an enabled entry whose ApplyStateChange returns false
        /// is shown as disabled and busy, then RevertEnabledState runs and IsBusy clears on the
        /// dispatcher.
        /// </summary>
        public void ChangeState(StartupProgramEventArgs item, Action restricted = null, Action<bool> complete = null, bool batchProcessing = false)
        {
            if (item == null) return;
            bool newState = !item.IsEnabled;

            if (!newState && !UserEnvironment.CanPreformRestrictionCheck(this))
            {
                if (restricted != null)
                    restricted.Invoke();

                return;
            }

            item.IsBusy = true;
            item.IsEnabled = newState;

            bool success = false;
            // When the Smart Scan results view holds a startup view model, its inline view mirrors
            // the call as Working, then Success or Failure, unless batch processing suppresses it.
            StartupResultsViewModel smartVm = SmartScanViewModel.Instance.ResultsViewModel?.StartupViewModel;

            if (smartVm != null && !batchProcessing)
            {
                smartVm.CurrentView = InlineView.Working;
            }
            IpcClients.Invoke<IStartupProgramService>(
                s =>
                {
                    // success is set inside the service delegate and read later in the completion
                    // delegate; it stays false if the call throws.
                    success = s.Wrapper().ApplyStateChange(item, item.IsEnabled, UserEnvironment.UserSID);

                    if (!newState && success)
                    {
                        // A successful disable satisfies the Smart Scan segment, the same as a
                        // scan that finds no enabled entries.
                        IsSmartScanSegmentSatisfied = true;
                    }
                }, 
                ar =>
                {
                    try
                    {
                        IpcClients.EndInvoke(ar);
                    }
                    catch (Exception e)
                    {
                        Log.Exception(LogCat, e, "Exception during startup program state change call");
                    }
                    finally
                    {
                        // The outcome is applied on the dispatcher whether or not EndInvoke threw,
                        // so IsBusy is always cleared and complete always runs.
                        SafeInvoker.SafeInvoke(Application.Current.Dispatcher,
                            () =>
                            {
                                if (!success)
                                {
                                    item.RevertEnabledState();
                                }
                                item.IsBusy = false;
                                if (smartVm != null && !batchProcessing)
                                {
                                    smartVm.CurrentView = success ? InlineView.Success : InlineView.Failure;
                                }
                                complete?.Invoke(success);
                            });
                    }
                });
        }

        protected virtual void OnScanCompleted()
        {
            ScanCompleted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Passes the startup-programs key, the unlock texts with the brand name filled in, the
        /// upgrade origin and "EPP" to the main window's free-user paywall, and forwards the close
        /// callback.
        /// </summary>
        public void ShowFreeUserPaywallLightBox(Action closedCallback)
        {
            MainWindowViewModel.Instance.ShowFreeUserPaywallLightBox(ApplicationConstants.KeyStartupPrograms,
                    L._i("Unlock Startup Manager"),
                    L._i("Unlock the ability to fix your startup programs with [BrandedBrowserProtection]", () => L.args(Loadable<Config>.Instance.BrandDisplayName)),
                    L._i("with {0} Startup Manager makes it easy to speed up your computer.{1}"
                            + "Upgrade to [BrandedBrowserProtection] to remove unwanted programs that start up when you turn on your computer using the Startup Manager.",
                            () => L.args(Loadable<Config>.Instance.BrandDisplayName, Environment.NewLine)),
                    L._i("Unlock"),
                    SS_URL_ORIGIN.UpgradePaywallRestrictionStartupManager,
                    "EPP",
                    closedCallback);
        }

        public void ShowTrialUserPaywallLightBox(Action closedCallback) { /* Not applicable as we show nag after scan for trial users */ }

        /// <summary>
        /// Shows nothing unless the account is free or evaluation and the change came from Smart
        /// Scan results. IsFreeScanTrial picks both the body text and the pair of upgrade origins.
        /// The image name embeds the bool IsEnabled, so a re-enabled entry gives
        /// smart_scan_startup_nag_True.png.
        /// </summary>
        public void ShowFreeOrTrialEditionNag(StartupProgramEventArgs changedProgram)
        {
            if (!Loadable<Account>.Instance.IsFreeOrEvaluation) {return;}
            if (!CleaningViaSmartScanResults) {return;}
            string brandName = Loadable<Config>.Instance.BrandDisplayName;
            bool isFreeScanTrial = Loadable<Account>.Instance.IsFreeScanTrial;

            MainWindowViewModel.Instance.ShowFreeOrTrialUserNagLightBox(
                    L._i("Startup programs updated!"),
                    L._i("You just changed a startup program and [BrandedBrowserProtection] doesn’t normally allow you to do that while using the Free Edition.", () => L.args(brandName)),
                    new List<FreeAndTrialNagDataPoint> { new FreeAndTrialNagDataPoint(changedProgram.Name.WrapAsTranslatable(), changedProgram.IsEnabled ? L._i("Active") : L._i("Inactive")) },
                    isFreeScanTrial
                        ? L._i("You have [BrandedBrowserProtection] for [1] hours for free, but want to manage startup programs {0} full-time? Upgrade and unlock Startup Manager by clicking below!", () => L.args(brandName, Loadable<Account>.Instance.FreeScanGracePeriodHours))
                        : L._i("You’re currently running the free [Text], which doesn't allow you to update your startup programs. In addition to [Text], the [BrandedBrowserProtection] includes Startup Manager, which removes unwanted programs so your computer starts faster! Want to speed things up? Upgrade and unlock Startup Manager by clicking below!", () => L.args(Text.SafeBrandedEvaulationTrialMessage.Translation, brandName)),
                    isFreeScanTrial
                        ? SS_URL_ORIGIN.UpgradeNagFreeTrialSmartScanResultsStartupManager
                        : SS_URL_ORIGIN.UpgradeNagFreeUserSmartScanResultsStartupManager,
                    isFreeScanTrial
                        ? SS_URL_ORIGIN.UpgradeNagFreeTrialSmartScanResultsStartupManagerUpgradeButton
                        : SS_URL_ORIGIN.UpgradeNagFreeUserSmartScanResultsStartupManagerUpgradeButton,
                    ApplicationConstants.KeyStartupPrograms,
                    $"Notifications/Upgrades-New/smart_scan_startup_nag_{changedProgram.IsEnabled}.png");
        }

        /// <summary>
        /// Raised on every ProgressPercent set, carrying the value just stored.
        /// </summary>
        protected virtual void OnProgressPercentChanged(double value)
        {
            ProgressPercentChanged?.Invoke(this, new PercentEventArgs(value));
        }

        protected virtual void OnServiceFaulted()
        {
            ServiceFaulted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The event arguments carry this class's LogCat.
        /// </summary>
        protected virtual void OnSmartScanError()
        {
            SmartScanError?.Invoke(this, new SmartScanEventArgs(LogCat));
        }
    }
}
