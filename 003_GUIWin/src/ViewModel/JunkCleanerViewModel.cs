using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Branding.Desktop;
using CyleRia;
using CyleRia.User;
using Engine.Win.ipc;
using Engine.Win.ipc.JunkShredder;
using GetText;
using Garleria.WPF;
using Garleria.WPF.Util;
using GUI.Win.Util;
using SystemToolsWindows.DiskCleaner;
using Utilizr;
using Utilizr.Conversion;
using Utilizr.Logging;

namespace GUI.Win.ViewModel
{
    /// <summary>
    /// Single instance for the Junk Cleaner page, driven by the junk shredder service callbacks.
    /// </summary>
    public class JunkCleanerViewModel : ParentViewModel, INavigationProvider, IRestrictedViewModel
    {
        private static JunkCleanerViewModel _instance;
        private ProgressState _progressState;

        public static JunkCleanerViewModel Instance => _instance ?? (_instance = new JunkCleanerViewModel());

        public NavigationItemViewModel NavItemVm { get; }

        public bool AllowedOnFree => !Loadable<Account>.Instance.FreeScanGracePeriodExpired;
        public bool AllowedOnTrial { get; } = true;
        public bool AllowedOnExpiredTrial { get; }

        public ObservableCollection<DiskItem> Items { get; } = new ObservableCollection<DiskItem>();

        public DataPointInfo FoundDataPoint { get; } = new DataPointInfo(L._i("Junk found"), p => ByteConverter.ToBytesString(p, 2));

        public DataPointInfo RemovedDataPoint { get; } = new DataPointInfo(L._i("Junk removed"), p => ByteConverter.ToBytesString(p, 2));

        public ProgressState ProgressState
        {
            get => _progressState;
            private set
            {
                SetField(ref _progressState, value);
                // HasScanned depends on ProgressState, so it is raised together with it.
                OnPropertyChanged(nameof(HasScanned));
            }
        }

        /// <summary>
        /// Unlike the Browsers page, a finished clean still counts as scanned.
        /// </summary>
        public bool HasScanned => ProgressState == ProgressState.Scanned || ProgressState == ProgressState.Cleaned;

        public ICommand ScanCommand { get; }

        public ICommand CleanCommand { get; }

        /// <summary>
        /// Each read builds new info with the current user SID and local app data path.
        /// </summary>
        private static DiskCleanerInfo Info => new DiskCleanerInfo
        {
            UserSID = UserEnvironment.UserSID,
            UserLocalAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
        };

        private JunkCleanerViewModel()
        {
            NavItemVm = new NavigationItemViewModel(nameof(JunkCleanerViewModel), L._i("Junk Cleaner"),
                L._i("Find and remove junk files that take up space."), NavCategory.Tuneup, false, null);
            NavItemVm.View = new LazyUI(() => new View.JunkCleaner { DataContext = this });
            ScanCommand = new RelayCommand(p => StartScan());
            CleanCommand = new RelayCommand(p => Clean());

            var callbacks = JunkShredderServiceCallbacks.Instance;
            callbacks.DiskItemFound += (s, e) => SafeInvoker.SafeInvoke(Application.Current?.Dispatcher, () =>
            {
                Items.Add(e.Item);
                // The total comes from the service's running count and is not summed here.
                FoundDataPoint.Total = e.TotalFoundBytes;
            });
            callbacks.DiskScanComplete += (s, e) => ProgressState = ProgressState.Scanned;
            callbacks.DiskItemDeleted += (s, e) => RemovedDataPoint.Total = e.TotalDeletedBytes;
            callbacks.DiskCleanComplete += (s, e) =>
            {
                // After a clean the list is emptied but the found total stays, so both totals
                // remain visible.
                SafeInvoker.SafeInvoke(Application.Current?.Dispatcher, Items.Clear);
                ProgressState = ProgressState.Cleaned;
            };
            callbacks.Disconnected += (s, e) =>
            {
                if (ProgressState == ProgressState.Scanning || ProgressState == ProgressState.Cleaning)
                    ProgressState = ProgressState.NotStarted;
            };
        }

        public void StartScan()
        {
            lock (this)
            {
                // The lock keeps the check and the switch to Scanning together, so neither a
                // second scan nor a scan during cleaning can start.
                if (ProgressState == ProgressState.Scanning || ProgressState == ProgressState.Cleaning)
                    return;
                ProgressState = ProgressState.Scanning;
            }
            // A new scan resets the list and both totals before the service is called.
            SafeInvoker.SafeInvoke(Application.Current?.Dispatcher, Items.Clear);
            FoundDataPoint.Total = 0;
            RemovedDataPoint.Total = 0;
            Call(s => s.Wrapper().StartScan(Info, false));
        }

        private void Clean()
        {
            // Cleaning needs the Scanned state, at least one item and a passed restriction check.
            if (ProgressState != ProgressState.Scanned || !Items.Any() || !UserEnvironment.CanPreformRestrictionCheck(this))
                return;
            ProgressState = ProgressState.Cleaning;
            // This snapshot is what gets sent, even if Items changes later.
            var items = Items.ToList();
            // StartClean runs only if queueing succeeded. Either call failing restores the earlier
            // state.
            Call(s => s.Wrapper().QueueCleanChunk(items) && s.Wrapper().StartClean(Info));
        }

        public void ShowFreeUserPaywallLightBox(Action closedCallback)
        {
            // The paywall quotes the size the free scan found.
            MainWindowViewModel.Instance.ShowFreeUserPaywallLightBox(nameof(JunkCleanerViewModel), L._i("Unlock Junk Cleaner"),
                L._i("Your free scan found {0} of junk", () => L.args(FoundDataPoint.TotalString)),
                L._i("Upgrade to {0} to remove it and free up space.", () => L.args(Config.Instance.BrandDisplayName)),
                L._i("Unlock"), SS_URL_ORIGIN.UpgradePaywallRestrictionJunkCleaner, BitmapPaths.PT_Junk, closedCallback);
        }

        public void ShowTrialUserPaywallLightBox(Action closedCallback) { }

        // A call the service refused or that failed leaves the page as it was before it.
        private void Call(Func<IJunkShredderService, bool> call)
        {
            // Callers set ProgressState before calling, so Cleaning maps back to Scanned and
            // Scanning maps back to NotStarted.
            var before = ProgressState == ProgressState.Cleaning ? ProgressState.Scanned : ProgressState.NotStarted;
            bool started = false;
            IpcClients.Invoke<IJunkShredderService>(s => started = call(s), ar =>
            {
                try
                {
                    IpcClients.EndInvoke(ar);
                }
                catch (Exception e)
                {
                    Log.Exception(LogCat, e);
                }
                // Exceptions from EndInvoke are logged, not rethrown.
                if (!started)
                    ProgressState = before;
            });
        }
    }
}
