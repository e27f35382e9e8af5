using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using CyleRia;
using Avira.SavapiNET;
using Engine.Win;
using Engine.Win.ipc.Antivirus;
using Engine.Win.ipc.SSApp;
using Engine.Win.ipc.UrlBlock;
using Engine.Win.UrlBlock;
using GetText;
using Garleria.WPF;
using Garleria.WPF.Model;
using GUI.Win.Notifications.LightBox.Account;
using GUI.Win.Notifications.LightBox.App;
using GUI.Win.Notifications.LightBox.Marketing;
using GUI.Win.Util;
using GUI.Win.View;
using SharedDesktop.Website;
using Utilizr.Logging;

namespace GUI.Win.ViewModel
{
    /// <summary>
    /// Root view model of the main window. It builds the navigation list from a fixed set of
    /// providers, owns the current page and lightbox, and turns service callbacks into UI.
    /// </summary>
    public class MainWindowViewModel : ParentViewModel
    {
        private static MainWindowViewModel _instance;
        /// <summary>
        /// Created on first access. The constructor subscribes to the service callbacks, so that
        /// first access is what wires those events up.
        /// </summary>
        public static MainWindowViewModel Instance => _instance ?? (_instance = new MainWindowViewModel());

        /// <summary>
        /// Raised at most once, from SetAppReady.
        /// </summary>
        public static event EventHandler AppReady;

        private NavigationItemViewModel _currentView;
        private LightBoxInfo _currentLightBox = LightBoxInfo.Empty();
        private readonly List<object> _navProviders;
        /// <summary>
        /// Keyed by file path, so repeated callbacks for one file update the same window instead of
        /// opening another.
        /// </summary>
        private readonly Dictionary<string, ApcCallbackViewModel> _apcScans = new Dictionary<string, ApcCallbackViewModel>();

        public TrayIcon TrayIcon { get; }

        public ObservableCollection<NavigationItemViewModel> NavItems { get; } = new ObservableCollection<NavigationItemViewModel>();

        public bool IsAppReady { get; private set; }

        public NavigationItemViewModel CurrentView
        {
            get => _currentView;
            set
            {
                // Selecting the page already shown fires no hooks and raises no change notice.
                if (_currentView == value)
                    return;
                // The hooks run before the field changes: first the old page's unshown hook, then
                // the new page's shown hook. This lets a page refresh its bindings before it
                // becomes visible.
                _currentView?.PreNavItemUnshown?.Invoke();
                value?.PreNavItemShown?.Invoke();
                _currentView = value;
                OnPropertyChanged(nameof(CurrentView));
                // Every real page change may start the add-on check for the new page.
                OfferAddon(value);
            }
        }

        public LightBoxInfo CurrentLightBox
        {
            get => _currentLightBox;
            set
            {
                if (_currentLightBox == value)
                    return;
                // The replaced lightbox is hidden first, so only one shows at a time. Setting null
                // only drops the reference and leaves the old one's Show flag as it was.
                if (_currentLightBox != null && value != null)
                    _currentLightBox.Show = false;
                _currentLightBox = value;
                OnPropertyChanged(nameof(CurrentLightBox));
            }
        }

        private MainWindowViewModel()
        {
            // Order here decides the order within a category, because the sort in BuildNavigation
            // is stable.
            _navProviders = new List<object>
            {
                ProtectionStatusViewModel.Instance,
                QuarantineViewModel.Instance,
                AdBlockViewModel.Instance,
                IdentityViewModel.Instance,
                PasswordVaultViewModel.Instance,
                FriendsAndFamilyViewModel.Instance,
                DataBreachViewModel.Instance,
                SystemTuneupViewModel.Instance
            };
            // Hiding or showing a group rebuilds the whole list on the UI thread.
            foreach (var group in _navProviders.OfType<IGroupNavigationProvider>())
                group.NavGroupVm.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(NavigationGroupViewModel.IsHidden))
                        SafeInvoker.SafeInvoke(Application.Current?.Dispatcher, BuildNavigation);
                };
            // Build first, so the start page is the first item after sorting, or null if no
            // provider yields one.
            BuildNavigation();
            CurrentView = NavItems.FirstOrDefault();

            TrayIcon = new TrayIcon();

            // A check the user asked for (tray menu) shows its progress in a lightbox.
            SSAppServiceCallbacks.Instance.CheckingForUpdates += isUserInitiated =>
            {
                if (isUserInitiated)
                    SafeInvoker.SafeInvoke(Application.Current?.Dispatcher, ShowAutoUpdateLightbox);
            };
            // These callbacks are marshalled to the dispatcher because they create and update
            // windows.
            AntivirusServiceCallbacks.Instance.ApcAction += (s, data) =>
                SafeInvoker.SafeInvoke(Application.Current?.Dispatcher, () => ShowApcScan(data));
            // URL events go to the notification manager on the thread that raised them.
            UrlBlockerServiceCallbacks.Instance.UrlBlocked += (s, e) => ShowUrlEvent(e);
            UrlBlockerServiceCallbacks.Instance.UrlWarning += (s, e) => ShowUrlEvent(e);
        }

        private static void ShowUrlEvent(UrlEventArgs e)
        {
            SSApp.AppState.NotificationManager.ShowUrlEventNotification(e.Host, e.Category.ToFriendly(), e.Address, e.Port,
                e.ProcessName, e.ProcessPath, e.Category, e.IsWarning);
        }

        private void OfferAddon(NavigationItemViewModel item)
        {
            // A provider matches when its own item, or its group's header item, is the page being
            // shown.
            var addon = _navProviders.OfType<IAddonViewModel>().FirstOrDefault(p =>
                ((p as INavigationProvider)?.NavItemVm ?? (p as IGroupNavigationProvider)?.NavGroupVm.NavItemVm) == item);
            // The check runs only for add-on pages that show the padlock or whose add-on has
            // expired.
            if (addon != null && (item.ShowAddonPadlock || addon.HasAddonExpired))
                UserEnvironment.CanPreformAddonCheck(addon);
        }

        private void ShowApcScan(ApcScanData data)
        {
            // The first callback for a path opens a window. Later ones only update that window's
            // state.
            if (!_apcScans.TryGetValue(data.FilePath, out var viewModel))
            {
                viewModel = new ApcCallbackViewModel(data.FilePath);
                var window = new ApcCallback(viewModel);
                // Closing the window frees the path, so the next callback for that file opens a
                // fresh window.
                window.Closed += (s, e) =>
                {
                    _apcScans.Remove(data.FilePath);
                    viewModel.Dispose();
                };
                _apcScans[data.FilePath] = viewModel;
                window.Show();
                viewModel.WasShown = true;
            }
            // Applied on every callback, including the one that opened the window.
            viewModel.IsClean = data.IsClean;
            viewModel.ScanComplete = data.ScanComplete;
        }

        private void ShowAutoUpdateLightbox()
        {
            var viewModel = new AutoUpdateViewModel(true, CloseCurrentLightBox);
            // The view model is disposed through the lightbox's closed callback.
            var lightBox = new LightBoxInfo(new AutoUpdate { DataContext = viewModel }, true, false, false, viewModel.Dispose);
            viewModel.UpdateLightBoxCloseButton(lightBox);
            CurrentLightBox = lightBox;
        }

        private void BuildNavigation()
        {
            // Plain providers are always listed. A hidden group contributes neither its header nor
            // its children.
            var items = new List<NavigationItemViewModel>();
            foreach (var provider in _navProviders)
            {
                if (provider is INavigationProvider item)
                {
                    items.Add(item.NavItemVm);
                }
                else if (provider is IGroupNavigationProvider group && !group.NavGroupVm.IsHidden)
                {
                    items.Add(group.NavGroupVm.NavItemVm);
                    items.AddRange(group.NavGroupVm.Items);
                }
            }

            // Refilled in place so bindings keep the same collection instance.
            NavItems.Clear();
            // OrderBy is stable, so items of one category keep provider order, with a group header
            // ahead of its children.
            foreach (var navItem in items.OrderBy(p => p.Category))
                NavItems.Add(navItem);

            // If the shown page disappeared, for example because its group was hidden, fall back
            // to the first item.
            if (CurrentView != null && !NavItems.Contains(CurrentView))
                CurrentView = NavItems.FirstOrDefault();
        }

        public void SetAppReady()
        {
            // Later calls neither change state nor raise AppReady again.
            if (IsAppReady)
                return;
            IsAppReady = true;
            AppReady?.Invoke(this, EventArgs.Empty);
        }

        public static void OpenMainWindowAndBringIntoFocus()
        {
            var window = Application.Current?.MainWindow;
            if (window == null)
                return;

            // A hidden or minimized window is shown and restored before it is activated and
            // focused.
            window.Show();
            if (window.WindowState == WindowState.Minimized)
                window.WindowState = WindowState.Normal;
            window.Activate();
            window.Focus();
        }

        public void ShowSettings()
        {
            ShowSettingsPage(Settings.GeneralSettingsViewModel.Instance);
        }

        public void ShowSettingsPage(INavigationProvider settingsPage)
        {
            CurrentView = settingsPage.NavItemVm;
        }

        public void CloseCurrentLightBox()
        {
            // Only hides the lightbox. The reference stays until another lightbox replaces it.
            if (CurrentLightBox != null)
                CurrentLightBox.Show = false;
        }

        private void ShowLightBox(UIElement content, Action closedCallback)
        {
            CurrentLightBox = new LightBoxInfo(content, true, true, false, closedCallback);
        }

        public void ShowPostCleanLightbox()
        {
            // Reuses the warning lightbox with an OK button for a message that is not an error.
            ShowErrorLightgbox(L._i("Cleaning is complete."));
        }

        public void ShowErrorLightgbox(ITranslatable message, string buttonText = null, Action closedCallback = null)
        {
            var warning = new Warning
            {
                Message = message,
                ButtonMessage = buttonText != null ? L._i(buttonText) : L._i("OK"),
                ButtonCommand = new RelayCommand(p => CloseCurrentLightBox())
            };
            ShowLightBox(warning, closedCallback);
        }

        private void ShowWebsiteOffer(ITranslatable title, ITranslatable message, ITranslatable buttonText, SS_URL url, SS_URL_ORIGIN origin, Action closedCallback)
        {
            // Confirming closes the lightbox before opening the website. "Not now" only closes it.
            var confirm = new Confirm(title, message, buttonText, L._i("Not now"),
                () =>
                {
                    CloseCurrentLightBox();
                    SSApp.AppState.WebsiteLinks.LoginToWebsiteAsync(url, origin);
                },
                CloseCurrentLightBox);
            ShowLightBox(confirm, closedCallback);
        }

        public void ShowInAppPurchaseLightbox(InAppPurchaseViewModel viewModel, Action closedCallback)
        {
            viewModel.Close += (s, e) => CloseCurrentLightBox();
            ShowLightBox(new InAppPurchase { DataContext = viewModel }, closedCallback);
        }

        public void ShowFreeUserPaywallLightBox(string key, ITranslatable title, ITranslatable header, ITranslatable message,
            ITranslatable buttonText, SS_URL_ORIGIN origin, string image, Action closedCallback)
        {
            Log.Info(LogCat, $"Free user paywall for {key}");
            // Header and message joined by a line break, e.g. "Go further" and "Unlock all tools"
            // give two lines.
            var text = L._i("{0}{1}{2}", () => L.args(header.Translation, Environment.NewLine, message.Translation));
            ShowWebsiteOffer(title, text, buttonText, SS_URL.UPGRADE, origin, closedCallback);
        }

        public void ShowFreeOrTrialUserNagLightBox(ITranslatable title, ITranslatable header, List<FreeAndTrialNagDataPoint> dataPoints,
            ITranslatable message, SS_URL_ORIGIN origin, SS_URL_ORIGIN buttonOrigin, string key, string detail, string extraDetail = null)
        {
            Log.Info(LogCat, $"Free or trial user nag for {key}: {detail} {extraDetail}");
            // Header, then one "Label: Value" line per data point, then the message. With two
            // points that gives four lines.
            var text = L._i("{0}{1}{2}{1}{3}", () => L.args(header.Translation, Environment.NewLine,
                string.Join(Environment.NewLine, dataPoints.Select(p => p.Label.Translation + ": " + p.Value.Translation)),
                message.Translation));
            ShowWebsiteOffer(title, text, L._i("Upgrade"), SS_URL.UPGRADE, buttonOrigin, null);
        }

        public void ShowPremiumFeatureUpgradeLightbox(string page, ITranslatable title, ITranslatable description, string buttonText,
            SS_URL url, SS_URL_ORIGIN origin, bool isChildAccount, Action closedCallback)
        {
            // The string button text is a translation format whose {0} is the brand display name.
            ShowPremiumFeatureUpgradeLightbox(page, title, description,
                L._i(buttonText, () => L.args(Branding.Desktop.Config.Instance.BrandDisplayName)), url, origin, isChildAccount, closedCallback);
        }

        public void ShowPremiumFeatureUpgradeLightbox(string page, ITranslatable title, ITranslatable description, ITranslatable buttonText,
            SS_URL url, SS_URL_ORIGIN origin, bool isChildAccount, Action closedCallback)
        {
            Log.Info(LogCat, $"Premium feature upgrade for {page}");
            // Child accounts get a plain notice with OK instead of a website upgrade offer.
            if (isChildAccount)
                ShowLightBox(new Warning
                {
                    Message = description,
                    ButtonMessage = L._i("OK"),
                    ButtonCommand = new RelayCommand(p => CloseCurrentLightBox())
                }, closedCallback);
            else
                ShowWebsiteOffer(title, description, buttonText, url, origin, closedCallback);
        }

        public void ShowAddonExpiredLightbox(string page, ITranslatable title, ITranslatable message, ITranslatable buttonText,
            string trackingKey, SS_URL url, SS_URL_ORIGIN origin, Action closeCallback)
        {
            Log.Info(LogCat, $"Add-on expired for {page} ({trackingKey})");
            ShowWebsiteOffer(title, message, buttonText, url, origin, closeCallback);
        }
    }
}
