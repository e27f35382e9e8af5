using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Branding.Desktop;
using CyleRia;
using CyleRia.User;
using GetText;
using Garleria.WPF;
using Garleria.WPF.Model;
using GUI.Win.Notifications.LightBox.App;
using GUI.Win.Util;
using SystemToolsWindows.WebData;
using SystemToolsWindows.WebData.Implementation;
using Utilizr;
using Utilizr.Async;
using Utilizr.Logging;

namespace GUI.Win.ViewModel
{
    /// <summary>
    /// Single instance for the Browsers page. Scanning runs in process, on a background task.
    /// </summary>
    public class BrowsersViewModel : ParentViewModel, INavigationProvider, IRestrictedViewModel
    {
        private static BrowsersViewModel _instance;
        private ProgressState _progressState;
        private List<AbstractWebData> _browsers = new List<AbstractWebData>();
        private LightBoxInfo _currentLightBox = LightBoxInfo.Empty();

        public static BrowsersViewModel Instance => _instance ?? (_instance = new BrowsersViewModel());

        public NavigationItemViewModel NavItemVm { get; }

        /// <summary>
        /// Free users may clean until their grace period expires. Trials may clean, expired trials
        /// may not.
        /// </summary>
        public bool AllowedOnFree => !Loadable<Account>.Instance.FreeScanGracePeriodExpired;
        public bool AllowedOnTrial { get; } = true;
        public bool AllowedOnExpiredTrial { get; }

        public List<AbstractWebData> Browsers
        {
            get => _browsers;
            private set => SetField(ref _browsers, value);
        }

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

        public bool HasScanned => ProgressState == ProgressState.Scanned;

        public LightBoxInfo CurrentLightBox
        {
            get => _currentLightBox;
            private set => SetField(ref _currentLightBox, value);
        }

        public ICommand ScanCommand { get; }
        public ICommand CleanCookiesCommand { get; }
        public ICommand CleanHistoryCommand { get; }
        public ICommand ViewCookiesCommand { get; }

        /// <summary>
        /// Each read creates a new WebDataManagement for the current user.
        /// </summary>
        private static WebDataManagement Management => WebDataManagement.Create(UserEnvironment.UserSID);

        private BrowsersViewModel()
        {
            NavItemVm = new NavigationItemViewModel(nameof(BrowsersViewModel), L._i("Browsers"),
                L._i("Remove tracking cookies and browsing history."), NavCategory.Tuneup, false, null);
            NavItemVm.View = new LazyUI(() => new View.Browsers { DataContext = this });
            ScanCommand = new RelayCommand(p => StartScan());
            // Management is read when the command runs, so each clean gets a fresh instance.
            CleanCookiesCommand = new RelayCommand(p => Clean(p as AbstractWebData, Management.CleanCookies));
            CleanHistoryCommand = new RelayCommand(p => Clean(p as AbstractWebData, Management.CleanHistory));
            ViewCookiesCommand = new RelayCommand(p => ViewCookies(p as AbstractWebData));
        }

        public void StartScan()
        {
            lock (this)
            {
                // Only a running scan blocks a new one. The lock keeps the check and set together.
                if (ProgressState == ProgressState.Scanning)
                    return;
                ProgressState = ProgressState.Scanning;
            }
            AsyncHelper.BeginExecute(() =>
            {
                try
                {
                    // Cookies and history are loaded per browser before the list is published.
                    var browsers = Management.Browsers.ToList();
                    foreach (var browser in browsers)
                    {
                        browser.TryGetCookies();
                        browser.TryGetHistory();
                    }
                    // Replacing the whole list raises one change for the view. On an exception the
                    // previous list stays.
                    Browsers = browsers;
                }
                catch (Exception e)
                {
                    Log.Exception(LogCat, e);
                }
                // This runs even after an exception, so the page never stays in Scanning.
                ProgressState = ProgressState.Scanned;
            });
        }

        private void Clean(AbstractWebData browser, Func<AbstractWebData, bool> clean)
        {
            // Cleaning needs a finished scan and a passed restriction check. The check may show a
            // paywall instead.
            if (browser == null || ProgressState != ProgressState.Scanned || !UserEnvironment.CanPreformRestrictionCheck(this))
                return;
            if (!clean(browser))
                CurrentLightBox = new LightBoxInfo(new Warning
                {
                    Message = L._i("{0} could not be cleaned. Close it and try again.", () => L.args(browser.FriendlyName.Translation)),
                    ButtonMessage = L._i("OK"),
                    ButtonCommand = new RelayCommand(CloseCurrentLightBox)
                });
            // The rescan runs whether or not cleaning succeeded, so the list shows what is left.
            StartScan();
        }

        public void ShowFreeUserPaywallLightBox(System.Action closedCallback)
        {
            MainWindowViewModel.Instance.ShowFreeUserPaywallLightBox(nameof(BrowsersViewModel), L._i("Unlock browser cleaning"),
                L._i("Remove tracking cookies and browsing history"),
                L._i("Upgrade to {0} to clean your browsers.", () => L.args(Config.Instance.BrandDisplayName)),
                L._i("Unlock"), SS_URL_ORIGIN.UpgradePaywallRestrictionBrowsers, BitmapPaths.PT_Browsers, closedCallback);
        }

        public void ShowTrialUserPaywallLightBox(System.Action closedCallback) { }

        private void ViewCookies(AbstractWebData browser)
        {
            // Nothing opens for a browser whose cookies were not loaded.
            if (browser?.Cookies == null)
                return;
            var viewer = new CookieViewer(browser.WebBrowser, browser.Cookies, new RelayCommand(CloseCurrentLightBox));
            CurrentLightBox = new LightBoxInfo(viewer, true, true, true);
        }

        /// <summary>
        /// This only hides the current light box. The object stays as CurrentLightBox until the
        /// next one replaces it.
        /// </summary>
        private void CloseCurrentLightBox(object parameter = null)
        {
            CurrentLightBox.Show = false;
        }
    }
}
