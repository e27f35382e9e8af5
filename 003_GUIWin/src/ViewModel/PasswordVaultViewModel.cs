/*
 * Drives the password vault screen as a lazily created singleton that chooses between intro,
 * locked and unlocked views. The choice comes from the password manager's configured and locked
 * state plus setup completion, and it hosts the setup, unlock and list child view models. The
 * constructor wires handlers for lock, unlock, logout, login completion and account updates. It
 * also starts two endless background loops that wait on PwdVaultServer and PwdVaultView to start
 * the extension IPC server or bring the vault view forward. Once logged in, initialisation
 * configures the manager on a per-credential folder under Documents and starts an hourly timer
 * that makes a backup at most every seven days. It also supplies the addon and restriction hooks
 * that show upgrade, expired and order-pending light boxes, and keeps a dirty flag that the
 * auto-lock check reads.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using PasswordExtension;
using PasswordExtension.IPC;
using PasswordManager;
using Branding.Desktop;
using SharedDesktop.Model;
using SharedDesktop.UI;
using SharedDesktop.Website;
using static Engine.Win.SSApp;
using Engine.Win.ipc;
using Engine.Win.ipc.SSApp;
using CyleRia;
using CyleRia.User;
using CyleRia.Api;
using CyleRia.Api.Requests;
using Utilizr;
using Utilizr.Async;
using Utilizr.Conversion;
using Utilizr.FileSystem;
using Utilizr.IPC;
using Utilizr.Logging;
using Garleria.WPF;
using Garleria.WPF.Model;
using Garleria.WPF.Util;
using GUI.Win.IPC;
using GUI.Win.Notifications;
using GUI.Win.Notifications.LightBox.Account;
using GUI.Win.Notifications.LightBox.App;
using GUI.Win.Util;
using GUI.Win.View.PasswordManager;
using DesktopText = GUI.Win.Util.Text;
using GUI.Win.Util.Mutexes;
using MainWindowViewModel = GUI.Win.ViewModel.MainWindowViewModel;
using PWM;
using InAppPurchaseViewModel = GUI.Win.ViewModel.InAppPurchaseViewModel;
using GetText;
using static GetText.L;
using Action = System.Action;


namespace GUI.Win.ViewModel
{
    /// <summary>
    /// Implements navigation, addon and restriction interfaces so the main window can place the
    /// vault in its navigation and gate it behind purchase checks.
    /// </summary>
    public class PasswordVaultViewModel : ParentViewModel, IGroupNavigationProvider, IAddonViewModel, IRestrictedViewModel
    {
        /// <summary>
        /// Values computed by UpdateViews; each maps to one of the Showing* properties the view
        /// binds to.
        /// </summary>
        public enum ViewState
        {
            Intro,
            Locked,
            Unlocked
        }

        private static PasswordVaultViewModel _instance;

        /// <summary>
        /// Built on first access; with a private constructor this is the only way to obtain the
        /// view model.
        /// </summary>
        public static PasswordVaultViewModel Instance => _instance ?? (_instance = new PasswordVaultViewModel());


        /// <summary>
        /// The main view is created only when first needed, with this instance as its DataContext.
        /// </summary>
        private readonly LazyUI _guiMain;

        /// <summary>
        /// One Warning reused by every ShowError call; its OK button closes the nested light box.
        /// </summary>
        private readonly LazyLoadDispatch<Warning> _guiError;

        private ViewState _state;

        /// <summary>
        /// Read by the auto-lock check and the lock warning; CloseCurrentLightBox resets it to
        /// false.
        /// </summary>
        private bool _dirtyFlag;

        /// <summary>
        /// Set by Initialise to the folder the password manager is configured on.
        /// </summary>
        private string _pwdDir;

        /// <summary>
        /// Both light boxes start as empty LightBoxInfo objects rather than null.
        /// </summary>
        private LightBoxInfo _currentLightBox = LightBoxInfo.Empty();

        private LightBoxInfo _nestedLightBox = LightBoxInfo.Empty();

        /// <summary>
        /// Replaced on every Initialise, so each login has a single backup schedule.
        /// </summary>
        private System.Threading.Timer _backupTimer;



        #region Properties

        public NavigationGroupViewModel NavGroupVm { get; }


        #region Restricted Features 
        /// <summary>
        /// Free, trial and expired-trial users are all refused; the restriction callbacks below
        /// show the paywall instead.
        /// </summary>
        public bool AllowedOnFree { get; } = false;
        public bool AllowedOnTrial { get; } = false;
        public bool AllowedOnExpiredTrial { get; } = false;
        public SS_URL_ORIGIN InAppPurchaseTrackingBought => SS_URL_ORIGIN.IAP_BOUGHT;
        public SS_URL_ORIGIN InAppPurchaseTrackingFailed => SS_URL_ORIGIN.IAP_FAILED;
        public SS_URL_ORIGIN InAppPurchaseTrackingStillProcessing => SS_URL_ORIGIN.IAP_STILL_IN_PROCESSING;
        #endregion

        #region Addon Properties
        public string AddonPlanCode => PlanCodes.PwdVault;
        
        /// <summary>
        /// True when any of three holds: the account has the vault, an order was placed within 24
        /// hours, or a master password is already configured locally.
        /// </summary>
        public bool HasAddon => Account.Instance.HasPwdVault || HasOrderedAddonWithin24Hours || PwdManager.IsMasterPasswordConfigured;
        /// <summary>
        /// Expiry is never reported for this addon.
        /// </summary>
        public bool HasAddonExpired => false;
        public bool HasOrderedAddonWithin24Hours => UIState.Instance.PwdVaultAddonOrderedWithinLast24Hours;

        #endregion

        public LightBoxInfo CurrentLightBox
        {
            get { return _currentLightBox; }
            set
            {
                // Skips assignment and notification when the same box is set again.
                if (Equals(_currentLightBox,value)) { return; }
                _currentLightBox = value;
                OnPropertyChanged();
            }
        }


        public LightBoxInfo NestedLightBox
        {
            get { return _nestedLightBox; }
            set
            {
                if (Equals(_nestedLightBox, value)) { return; }
                _nestedLightBox = value;
                OnPropertyChanged();
            }
        }


        public PasswordVaultSetupViewModel SetupVm { get; }


        public PasswordVaultUnlockViewModel UnlockVm { get; }


        public PasswordVaultListViewModel ListVm { get; }


        /// <summary>
        /// Setter is private; only UpdateViews changes it.
        /// </summary>
        public ViewState State
        {
            get { return _state; }
            private set
            {
                if (_state == value)
                {
                    return;
                }
                _state = value;
                OnPropertyChanged();
                // The Showing* properties are derived from State, so they are notified here for
                // bindings to refresh.
                OnPropertyChanged(nameof(ShowingIntro));
                OnPropertyChanged(nameof(ShowingLock));
                OnPropertyChanged(nameof(ShowingList));
            }
        }


        public bool ShowingIntro => State == ViewState.Intro;


        public bool ShowingLock => State == ViewState.Locked;


        public bool ShowingList => State == ViewState.Unlocked;


        public string BaseDirectory { get; }


        /// <summary>
        /// Setter notifies only on a real change, so repeated writes of the same value raise
        /// nothing.
        /// </summary>
        public bool DirtyFlag
        {
            get { return _dirtyFlag; }
            set
            {
                if (_dirtyFlag == value) { return; }
                _dirtyFlag = value;
                OnPropertyChanged();
            }
        }
        #endregion


        private PasswordVaultViewModel()
        {
            var documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            // Resolves to Documents\<BrandName>\Password Vault; Initialise adds a per-credential
            // subfolder.
            BaseDirectory = PathHelper.Combine(documents, Config.Instance.BrandName, "Password Vault");
            SetupVm = new PasswordVaultSetupViewModel(this);
            UnlockVm = new PasswordVaultUnlockViewModel(this);
            ListVm = new PasswordVaultListViewModel(this);
            _guiMain = new LazyUI(() => new MainView { DataContext = this });

            _guiError = new LazyLoadDispatch<Warning>(() => new Warning
            {
                ButtonMessage = _i("cl_ok"),
                ButtonCommand = new RelayCommand(parameter => CloseNestedLightBox())
            });

            // Registers the navigation entry and attaches the lazily created main view as its
            // content.
            NavGroupVm = new NavigationGroupViewModel("Password Vault", _i("Password Vault\n"), NavCategory.Security, "navbar_ico_passwordvault.png", null, false);
            NavGroupVm.NavItemVm.View = _guiMain;
            // Does nothing when logged out; the LoginViewModel.Complete handler below calls it
            // again after login.
            InitialiseAsync();

            // On lock, loaded entries are cleared, the state is recomputed to Locked and both
            // light boxes are closed.
            PwdManager.Locked += (sender, args) =>
            {
                ListVm.ClearAll();
                UpdateViews();
                CloseCurrentLightBox();
                CloseNestedLightBox();
            };

            PwdManager.Unlocked += (sender, args) =>
            {
                ListVm.ReloadAll();
                UpdateViews();
            };

            // Reload runs only while unlocked; a locked vault ignores the event.
            PwdManager.BrowserExtensionInvalidated += (s, e) =>
            {
                if (PwdManager.IsLocked) { return; }
                ListVm.ReloadAll();
            };

            // With the Lock action, auto-lock may always proceed; otherwise pending edits
            // (DirtyFlag) hold it off.
            PwdAutoLock.CanLockCheck += (s, e) =>
            {
                if (SharedDesktop.Settings.Instance.PwdVaultAutoLockUnsavedChangesAction == AutoLockUnsavedAction.Lock)
                {
                    e.InLockableState = true;
                    return;
                }

                e.InLockableState = !DirtyFlag;
            };

            PwdAutoLock.ShowWarning += (s, e) =>
            {
                if (!SharedDesktop.Settings.Instance.PwdVaultAutoLockNotifcation) { return; }
                // With ShowWarning, pending edits hold the lock off, so there is no lock to warn of.
                if (SharedDesktop.Settings.Instance.PwdVaultAutoLockUnsavedChangesAction == AutoLockUnsavedAction.ShowWarning && DirtyFlag) { return; }

                // True only when edits are pending and the Lock action will lock anyway, so the
                // warning can mention unsaved changes.
                var unsavedChanges = DirtyFlag && SharedDesktop.Settings.Instance.PwdVaultAutoLockUnsavedChangesAction == AutoLockUnsavedAction.Lock;
                NotificationHelper.Instance.PwdVaultLockWarning(unsavedChanges);
            };

            // Logout locks and unconfigures the manager, so UpdateViews then returns Intro because
            // no master password is configured.
            AppState.LoggedOut += (sender, args) =>
            {
                PwdManager.Lock();
                PwdManager.UnConfigure();
                UpdateViews();
            };

            LoginViewModel.Complete += (sender, args) =>
            {
                InitialiseAsync();
            };

            // Once the account reports the vault, the order timestamp is reset to 0 because
            // HasAddon no longer needs the pending-order window.
            AppState.AccountDataUpdated += (s, e) =>
            {
                if (Account.Instance.HasPwdVault)
                {
                    UIState.Instance.PwdVaultAddonOrderPlacedUtc = 0;
                    UIState.SaveInstanceAsync();
                    UpdateViews();
                }
            };

            // Each loop blocks on its signal and acts once per signal, forever; it ends only if an
            // exception escapes, which LogCallback logs.
            AsyncHelper.BeginExecute(
                               () =>
                               {
                                   while (true)
                                   {
                                       PwdVaultServer.SafeWaitOne();
                                       StartPasswordExtensionServer();
                                   }
                               },
                               LogCallback);

            AsyncHelper.BeginExecute(
                               () =>
                               {
                                   while (true)
                                   {
                                       PwdVaultView.SafeWaitOne();
                                       ShowVaultViewForExt();
                                   }
                               },
                               LogCallback);
        }



        /// <summary>
        /// Example: configured and set up, not locked, not unlocking gives Unlocked; locked or
        /// still unlocking gives Locked, so the unlock view stays up during an unlock.
        /// </summary>
        public void UpdateViews()
        {
            // Intro wins whenever either the master password or setup is missing, whatever the
            // lock state.
            if (!PwdManager.IsMasterPasswordConfigured || !SetupVm.SetupComplete)
            {
                State = ViewState.Intro;
                return;
            }
            var unlocking = UnlockVm.IsUnlocking;
            State = PwdManager.IsLocked || unlocking ? ViewState.Locked : ViewState.Unlocked;
        }


        /// <summary>
        /// Completes an async call and logs any exception it threw instead of letting it escape the
        /// background thread.
        /// </summary>
        private void LogCallback(IAsyncResult ar)
        {
            try { AsyncHelper.EndExecute(ar); }
            catch (Exception ex) { Log.Exception(LogCat, ex, "pwd vault logging"); }
        }


        private void InitialiseAsync()
        {
            if (!AppState.IsLoggedIn) { return; }
            AsyncHelper.BeginExecute(Initialise, null, true);
        }

        /// <summary>
        /// Runs on a background thread. The folder is keyed by the API credential Id, so each
        /// account gets its own vault directory.
        /// </summary>
        private void Initialise()
        {
            _pwdDir = PathHelper.Combine(BaseDirectory, Loadable<ApiCredentials>.Instance.Id);
            if (!Directory.Exists(_pwdDir)) { Directory.CreateDirectory(_pwdDir); }

            PwdManager.Configure(_pwdDir);
            UpdateViews();

            // The old timer is disposed first so a second login does not leave two timers running
            // backups.
            _backupTimer?.Dispose();
            // First tick after 2 minutes (120,000 ms), then every hour (3,600,000 ms); Backup
            // itself decides whether a backup is due.
            _backupTimer = new System.Threading.Timer((o) => { Backup(); }, null, 120 * 1000, 3600 * 1000);

            if (Switches.IsPasswordExtension)
            {
                StartPasswordExtensionServer();
            }

            // Failures here are logged by LogCallback and not thrown, because throwOnError is
            // false.
            IpcClients.Invoke<ISSAppService>((appService) =>
            {
                appService.Wrapper().AddNativeMessageHostKeys();
                var hasPwdAddon = Account.Instance.HasPwdVault;
            }, LogCallback, throwOnError: false);
        }


        /// <summary>
        /// Ignored until the main window is ready and the user is logged in. The configured check
        /// is read before switching to the UI dispatcher.
        /// </summary>
        public void ShowVaultViewForExt()
        {
            if (!MainWindowViewModel.Instance.IsAppReady) { return;}
            if (!AppState.IsLoggedIn) { return;}

            bool hasMasterPwd = PwdManager.IsMasterPasswordConfigured;
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
            {
                UpdateViews();
                MainWindowViewModel.Instance.CurrentView = NavGroupVm.NavItemVm;
                if (!hasMasterPwd)
                {
                    // With no master password yet, the setup flow starts right after the view
                    // opens.
                    SetupVm.GetStartedCommand?.Execute(null);
                }
            });
        }


        private void Backup()
        {
            // A timestamp of zero or less means no backup was ever recorded, so one is due at
            // once.
            bool backupDue = SharedDesktop.Settings.Instance.LastPwdVaultBackupTimestamp <= 0;

            // Only create new backup every 7 days
            if (!backupDue)
            {
                // Example: a backup recorded at time T makes the next one due at T + 7 days, so
                // the hourly ticks before that return early.
                var backupDueTime = SharedDesktop.Settings.Instance.LastPwdVaultBackupTimestamp.ToDateTime().AddDays(7);
                backupDue = DateTime.UtcNow >= backupDueTime;
            }

            if (!backupDue) { return; }

            try
            {
                PwdManager.Backup();
                // The timestamp is written only after a successful backup, so a failure is retried
                // on the next hourly tick.
                SharedDesktop.Settings.Instance.LastPwdVaultBackupTimestamp = DateTime.UtcNow.ToUnixTimestamp();
                SharedDesktop.Settings.SaveInstance();
            }
            catch (Exception ex)
            {
                Log.Exception("Password Vault", ex, "Backup");
            }
        }


        public void StartPasswordExtensionServer()
        {
            try
            {
                Log.Info(LogCat, "Starting password extension server");
                // Exceptions are logged rather than rethrown, so the background signal loop keeps
                // waiting for the next request.
                SingletonServiceHelper<PwdExtService, IPwdExtService, IPwdExtServiceCallbacks>.StartServer(PasswordExtension.IPC.Info.ADDRESS);
            }
            catch (Exception ex)
            {
                Log.Exception("Password Extension", ex, "StartPasswordExtensionServer");
            }
        }

        #region IAddonViewModel Implementation

        /// <summary>
        /// Builds the purchase pitch for this addon. When the light box closes, the caller's
        /// callback runs first and then the setup flow starts.
        /// </summary>
        public void ShowInAppUpgradeLightBox(Addon addon, Action closedCallback)
        {
            var content = new InAppPurchaseViewModel(this, addon, "img_pwm.png", _i("Upgrade to add Password Vault to your subscription"),
                                                     _i("You're now protecting your digital privacy and security across all your devices and browsers."),
                                                     _i("You'll be guided through the set-up process so you can store your passwords, " +
                                                        "access them across all your devices and autofill logins and websites."),
                                                     _i("When you upgrade, we'll remove ads for you across Windows, Mac, Android and iOS."),
                                                     _i("Your passwords are protected with strong encryption."));
            MainWindowViewModel.Instance.ShowInAppPurchaseLightbox(content, () =>
            {
                closedCallback?.Invoke();
                SetupVm.GetStartedCommand.Execute(null);
            });
        }


        public void ShowPremiumFeatureUpgradeLightBox(Action closedCallback)
        {
            ITranslatable message = null;
            var isChildAccount = Account.Instance.IsChildAccount;
            // Child accounts get a message to ask the subscription owner; otherwise the text
            // depends on whether the account is paid.
            if (isChildAccount)
            {
                message = _i("Your password manager security and privacy features are unavailable while using a child account.{0}Speak with the owner of this subscription to access these settings.",
                             () => L.args(Environment.NewLine));
            }
            else
            {
                message = Account.Instance.IsPaid
                              ? _i("{0} Password Vault gives you a secure and private password manag" +
                                   "er, ad blocker, privacy protection, mobile protection and more.{1}It's " +
                                   "compatible with your existing web browser and mobile apps.", () => L.args(DesktopText.BrandDisplayNameEdition.Translation, Environment.NewLine))
                              : _i("Upgrade now and install {0} Password Vault to get a secure and private" +
                                   " password manager, ad blocker, privacy protection, mobile protec" +
                                   "tion and more.{1}It's compatible with your existing web browser and mobile apps.", () => L.args(DesktopText.BrandDisplayNameEdition.Translation, Environment.NewLine, Config.Instance.BrandDisplayName));
            }

            MainWindowViewModel.Instance.ShowPremiumFeatureUpgradeLightbox(
                "Password Vault", _i("Password Vault"), message,
                "img_pwm.png", SS_URL.UpgradeNoTrialNoMessage, SS_URL_ORIGIN.PaywallPlusPwd, isChildAccount: isChildAccount,
                closedCallback: closedCallback);
        }


        public void ShowAddonExpiredLightBox(Action closeCallback)
        {
            // The first message is the heading, followed by two body texts and the image, upgrade
            // link and tracking origin.
            MainWindowViewModel.Instance.ShowAddonExpiredLightbox("Password Vault", _i("Your 30 day Password Vault trial has ended."), _i("Upgrade to continue enjoying your secure and private password manager, " +
                                                                                          "ad blocker, privacy protection, mobile protection and more.\n" +
                                                                                          "Your data won't be deleted.", () => L.args(Config.Instance.BrandDisplayName)), _i("Install {0} Password Vault for secure and private password manager, " +
                                                                                                                             "ad blocker, privacy protection, mobile protection and more.", () => L.args(Config.Instance.BrandDisplayName)), "img_pwm.png",
                                                                  SS_URL.UpgradeFromExpiredTrial, SS_URL_ORIGIN.ExpiredTrialPlusPwd, closeCallback: closeCallback);
        }

        public void SetAddonOrderedTimestamp()
        {
            // Records when the order was placed; the AccountDataUpdated handler resets it to 0
            // once the account reports the vault.
            UIState.Instance.PwdVaultAddonOrderPlacedUtc = (long)DateTime.UtcNow.ToUnixTimestamp();
            UIState.SaveInstanceAsync();
        }

        public void ShowOrderPendingLightbox(Action closedCallback)
        {
            // The processing view's own close action hides the current light box; the caller's
            // callback is passed to the LightBoxInfo.
            var content = new InAppPurchaseOrderProcessing(_i("Your order is being processed."), addon: SS_URL_ORIGIN.ORDER_PENDING, closeCallback: () => CloseCurrentLightBox());
            CurrentLightBox = new LightBoxInfo(content, true, true, false, closedCallback);
        }

        #endregion


        #region Restriction Callbacks

        /// <summary>
        /// Free and trial users both get the same premium upgrade light box.
        /// </summary>
        public void ShowFreeUserPaywallLightBox(Action closedCallback)
        {
            ShowPremiumFeatureUpgradeLightBox(closedCallback);
        }

        public void ShowTrialUserPaywallLightBox(Action closedCallback)
        {
            ShowPremiumFeatureUpgradeLightBox(closedCallback);
        }

        #endregion

        public void ShowError(ITranslatable error)
        {
            // The shared Warning's message is overwritten, so a second error replaces the first
            // rather than stacking.
            _guiError.Value.Message = error;
            NestedLightBox = new LightBoxInfo(_guiError.Value, true, closedCallback: null);
        }

        public void CloseCurrentLightBox(object parameter = null)
        {
            // Clears pending edits and calls PwdAutoLock.InvalidateAutoLock even when no light box
            // is showing.
            DirtyFlag = false;
            PwdAutoLock.InvalidateAutoLock();

            if (CurrentLightBox == null) { return; }
            CurrentLightBox.Show = false;
        }

        public void CloseNestedLightBox(object parameter = null)
        {
            // Hides the nested box by setting Show to false; the LightBoxInfo object itself stays
            // assigned.
            if (NestedLightBox == null) { return; }
            NestedLightBox.Show = false;
        }
    }
}
