using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Engine.Win.ipc;
using Engine.Win.ipc.Applications;
using GetText;
using Garleria.WPF;
using GUI.Win.Util;
using SystemToolsWindows.Applications;
using Utilizr.Logging;

namespace GUI.Win.ViewModel
{
    /// <summary>
    /// Single instance that drives the Applications page from the applications service callbacks.
    /// </summary>
    public class ApplicationsViewModel : ParentViewModel, INavigationProvider
    {
        private static ApplicationsViewModel _instance;
        private ProgressState _progressState;

        public static ApplicationsViewModel Instance => _instance ?? (_instance = new ApplicationsViewModel());

        public NavigationItemViewModel NavItemVm { get; }

        public ObservableCollection<ApplicationsEventArgs> Items { get; } = new ObservableCollection<ApplicationsEventArgs>();

        public ProgressState ProgressState
        {
            get => _progressState;
            private set => SetField(ref _progressState, value);
        }

        public ICommand ScanCommand { get; }

        public ICommand UninstallCommand { get; }

        private ApplicationsViewModel()
        {
            NavItemVm = new NavigationItemViewModel(nameof(ApplicationsViewModel), L._i("Applications"),
                L._i("Remove programs you no longer use."), NavCategory.Tuneup, false, null);
            NavItemVm.View = new LazyUI(() => new View.Applications { DataContext = this });
            ScanCommand = new RelayCommand(p => StartScan());
            UninstallCommand = new RelayCommand(p => Uninstall());

            var callbacks = ApplicationsServiceCallbacks.Instance;
            // Items is bound to the view, so changes to it are made on the UI dispatcher.
            callbacks.ApplicationsItemFound += (s, e) => SafeInvoker.SafeInvoke(Application.Current?.Dispatcher, () => Items.Add(e));
            callbacks.ApplicationsScanComplete += (s, e) => ProgressState = ProgressState.Scanned;
            callbacks.ApplicationsItemUninstalled += (s, e) => SafeInvoker.SafeInvoke(Application.Current?.Dispatcher, () =>
            {
                // Both registry path and display name must match, and a failed uninstall leaves
                // the row in the list.
                var item = Items.FirstOrDefault(p => p.RegistryPath == e.RegistryPath && p.DisplayName == e.DisplayName);
                if (item != null && e.HasUninstalledSuccessfully)
                    Items.Remove(item);
            });
            callbacks.ApplicationsSetProgramsToUninstallComplete += (s, e) => ProgressState = ProgressState.Cleaned;
            // A disconnect during a scan or uninstall resets the page to NotStarted. Scanned and
            // Cleaned are kept.
            callbacks.Disconnected += (s, e) =>
            {
                if (ProgressState == ProgressState.Scanning || ProgressState == ProgressState.Cleaning)
                    ProgressState = ProgressState.NotStarted;
            };
        }

        public void StartScan()
        {
            // The lock makes the check and the switch to Scanning one step, so concurrent calls
            // cannot start two scans.
            lock (this)
            {
                if (ProgressState == ProgressState.Scanning || ProgressState == ProgressState.Cleaning)
                    return;
                ProgressState = ProgressState.Scanning;
            }
            SafeInvoker.SafeInvoke(Application.Current?.Dispatcher, Items.Clear);
            // If the scan cannot be started, the page falls back to NotStarted.
            Call(s => s.Wrapper().StartScan(UserEnvironment.UserSID), ProgressState.NotStarted);
        }

        private void Uninstall()
        {
            // The list is taken before any callback removes rows. With nothing marked, this does
            // nothing.
            var chosen = Items.Where(p => p.IsPendingUninstall).ToList();
            if (ProgressState != ProgressState.Scanned || !chosen.Any())
                return;
            ProgressState = ProgressState.Cleaning;
            // If the uninstall cannot be started, the page goes back to Scanned so the choice can
            // be retried.
            Call(s => s.Wrapper().SetProgramsToUninstall(chosen), ProgressState.Scanned);
        }

        /// <summary>
        /// started stays false when the call returns false or throws. In either case the state
        /// becomes onFailure. Exceptions from EndInvoke are logged, not rethrown.
        /// </summary>
        private void Call(Func<IApplicationsService, bool> call, ProgressState onFailure)
        {
            bool started = false;
            IpcClients.Invoke<IApplicationsService>(s => started = call(s), ar =>
            {
                try
                {
                    IpcClients.EndInvoke(ar);
                }
                catch (Exception e)
                {
                    Log.Exception(LogCat, e);
                }
                if (!started)
                    ProgressState = onFailure;
            });
        }
    }
}
