/*
 * Backs the identity-protection page as a single shared instance. It builds the navigation entry,
 * the six feature icons and the commands that send the user to the website, picking the dashboard
 * or the order page from the account's addon state. Account-derived properties are read fresh from
 * Account.Instance on each get, so the AccountDataUpdated and LocaleChanged handlers only re-raise
 * change notifications and refresh the padlock and icon text. Paywall, expired, purchase and
 * pending-order dialogs go either to MainWindowViewModel or out through CurrentLightBox.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows;
using GetText;
using Microsoft.Win32;
using SharedDesktop.UI;
using SharedDesktop.Website;
using Utilizr.Async;
using Utilizr.Image;
using Utilizr.Logging;
using Garleria.WPF.Model;
using PasswordExtension.UserEnvironment;
using GUI.Win.Util;
using GUI.Win.View.Util;
using Utilizr.Cryptography;
using Utilizr.Extensions;
using Utilizr.Net.Http;
using Garleria.WPF;
using CyleRia;
using SharedDesktop.Translation.Web;
using Utilizr.WPF.Util;
using GUI.Win.Notifications.LightBox.Account;
using STT;
using Engine.Win;
using CyleRia.Api.Requests;
using GUI.Win.Model;
using Branding.Desktop;
using CyleRia.User;
using GUI.Win.View;
using Utilizr.Conversion;
using Action = System.Action;


namespace GUI.Win.ViewModel
{
    public class IdentityViewModel : ParentViewModel, INavigationProvider, IAddonViewModel, IRestrictedViewModel
    {
        /// <summary>
        /// Created on the first read of Instance and reused afterwards, so the constructor's event
        /// subscriptions are attached once for that instance.
        /// </summary>
        private static IdentityViewModel _instance;
        public static IdentityViewModel Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new IdentityViewModel();
                return _instance;
            }
        }


        public NavigationItemViewModel NavItemVm { get; private set; }
        public bool AllowedOnFree { get; private set; }
        public bool AllowedOnTrial { get; private set; }
        public bool AllowedOnExpiredTrial { get; private set; }
        /// <summary>
        /// Same test as ShowingPaidNotExpired: the addon must be held and not expired, while
        /// ShowingRegisteredView only needs it held.
        /// </summary>
        public bool HasAddon => Account.Instance.HasIdProtectAndNotExpired;
        public bool HasAddonExpired => Account.Instance.IdProtectUpsellExpired;

        /// <summary>
        /// Reads a flag kept in UIState, which SetAddonOrderedTimestamp feeds by storing the order
        /// time.
        /// </summary>
        public bool HasOrderedAddonWithin24Hours => UIState.Instance.IdProtectAddonOrderedWithinLast24Hours;

        /// <summary>
        /// The four Manage* properties all switch on ShowingPaidNotExpired, so they are re-raised
        /// together whenever account data changes.
        /// </summary>
        public ITranslatable ManageTitle => ShowingPaidNotExpired
            ? SsTranslations.Account.IdentityProtection.Manage.ActiveTitle_Desc
            : SsTranslations.Account.IdentityProtection.Manage.NonActiveTitle_Desc;

        /// <summary>
        /// The message embeds the brand name and the current button caption, so it must be
        /// re-raised along with ManageButtonText on both account and locale changes.
        /// </summary>
        public ITranslatable ManageMessage => ShowingPaidNotExpired
            ? SsTranslations.Account.IdentityProtection.Manage.ActiveMessage_Desc.args(Config.Instance.BrandDisplayName,
                ManageButtonText.Translation)
            : SsTranslations.Account.IdentityProtection.Manage.NonActiveMessage_Desc.args(
                Config.Instance.BrandDisplayName, ManageButtonText.Translation);

        public ITranslatable ManageButtonText => ShowingPaidNotExpired
            ? SsTranslations.Account.IdentityProtection.Manage.ActiveButton_Desc
            : SsTranslations.Account.IdentityProtection.Manage.NonActiveButton_Desc;

        public string ManageIcon => ShowingPaidNotExpired ? ResourcesWin.Images.Shield_Heart : ResourcesWin.Images.Shield_Error;

        public ICommand GetStartedCommand { get; private set; }
        public ICommand ManageReactivateCommand { get; private set; }

        public IdProtectIconItem[] Icons { get; }

        private IdProtectIconItem _selectedIcon;

        /// <summary>
        /// Unlike CurrentLightBox, the setter has no equality check: it raises the change and
        /// restyles every icon on each assignment, even of the same item.
        /// </summary>
        public IdProtectIconItem SelectedIcon {
            get => _selectedIcon;
            set {
                _selectedIcon = value;
                OnPropertyChanged(nameof(SelectedIcon));
                UpdateIconOpacities(value);
            }
        }

        public bool ShowingRegisteredView => Account.Instance.HasIdProtect;
        public bool ShowingPaidNotExpired => Account.Instance.HasIdProtectAndNotExpired;

        /// <summary>
        /// Fixed origin values, one for each purchase outcome; none can change after construction.
        /// </summary>
        public CyleRia.SS_URL_ORIGIN InAppPurchaseTrackingBought { get; } = SS_URL_ORIGIN.AddonUpgrade_FromIdentityProtectionView_Bought;
        public CyleRia.SS_URL_ORIGIN InAppPurchaseTrackingFailed { get; } = SS_URL_ORIGIN.AddonUpgrade_FromIdentityProtectionView_Failed;
        public CyleRia.SS_URL_ORIGIN InAppPurchaseTrackingStillProcessing { get; } = SS_URL_ORIGIN.AddonUpgrade_FromIdentityProtectionView_StillProcessing;

        public string AddonPlanCode { get; } = PlanCodes.IdProtect;

        /// <summary>
        /// Starts as an empty LightBoxInfo rather than null, so CloseLightBox has an object to hide
        /// before any dialog was shown.
        /// </summary>
        private LightBoxInfo _currentLightBox = LightBoxInfo.Empty();
        public LightBoxInfo CurrentLightBox
        {
            get => _currentLightBox;
            set
            {
                // Assigning an equal lightbox returns early, so no change notification is raised
                // and the view does not react again.
                if (Equals(_currentLightBox, value))
                    return;
                _currentLightBox = value;
                OnPropertyChanged(nameof(CurrentLightBox));
            }
        }

        /// <summary>
        /// Private so the only way to get the view model is through Instance.
        /// </summary>
        private IdentityViewModel()
        {
            NavItemVm = new NavigationItemViewModel(
                ResourcesWin.Images.Navigation_IdentityProtection,
                SsTranslations.Account.IdentityProtection.PageTitle,
                SsTranslations.Account.IdentityProtection.PageDesc,
                NavCategory.Security,
                true,
                ResourcesWin.Images.IdentityProtection_Background);

            // LazyUI defers building the IdentityProtection view until it is needed; the view
            // binds to this shared instance.
            NavItemVm.View = new LazyUI(() => new IdentityProtection {DataContext = this});
            // The padlock uses HasIdProtect, so an expired addon still hides it; only an account
            // that never held the addon sees it.
            NavItemVm.ShowAddonPadlock = !Account.Instance.HasIdProtect;
            NavItemVm.AddonPadlockTooltip = SsTranslations.IdentityProtection.BlockFeatureMessage.args(Config.Instance.BrandDisplayName);

            // Built once; on a locale change each item is told to refresh its text through
            // InvalidateLocale rather than the array being rebuilt.
            Icons = new[]
            {
                new IdProtectIconItem()
                {
                    IconRaw = ResourcesWin.Images.Addon_ChangePass2,
                    Text = SsTranslations.Account.IdentityProtection.Section1_Title,
                    Tooltip = SsTranslations.Account.IdentityProtection.Section1_Desc
                },
                new IdProtectIconItem()
                {
                    IconRaw = ResourcesWin.Images.Addon_HackAlerts,
                    Text = SsTranslations.Account.IdentityProtection.Section2_Title,
                    Tooltip = SsTranslations.Account.IdentityProtection.Section2_Desc.args(Config.Instance.BrandDisplayName)
                },
                new IdProtectIconItem()
                {
                    IconRaw = ResourcesWin.Images.Addon_DarkWeb,
                    Text = SsTranslations.Account.IdentityProtection.Section3_Title,
                    Tooltip = SsTranslations.Account.IdentityProtection.Section3_Desc.args(Config.Instance.BrandDisplayName)
                },
                new IdProtectIconItem()
                {
                    IconRaw = ResourcesWin.Images.Addon_SecureNotes,
                    Text = SsTranslations.Account.IdentityProtection.Section4_Title,
                    Tooltip = SsTranslations.Account.IdentityProtection.Section4_Desc
                },
                new IdProtectIconItem()
                {
                    IconRaw = ResourcesWin.Images.Addon_MasterPassword,
                    Text = SsTranslations.Account.IdentityProtection.Section5_Title,
                    Tooltip = SsTranslations.Account.IdentityProtection.Section5_Desc.args(Config.Instance.BrandDisplayName)
                },
                new IdProtectIconItem()
                {
                    IconRaw = ResourcesWin.Images.Addon_VaultHealth,
                    Text = SsTranslations.Account.IdentityProtection.Section6_Title,
                    Tooltip = SsTranslations.Account.IdentityProtection.Section6_Desc.args(Config.Instance.BrandDisplayName)
                }
            };


            GetStartedCommand = new RelayCommand(GetStarted);
            ManageReactivateCommand = new RelayCommand(ManageOrReactivate);

            // Subscribed for the life of the instance and never detached; the handler only
            // re-raises notifications because the properties compute their values on each read.
            SSApp.AppState.AccountDataUpdated += (s, e) =>
            {
                OnPropertyChanged(
                    nameof(ShowingRegisteredView), 
                    nameof(ShowingPaidNotExpired), 
                    nameof(ManageTitle),
                    nameof(ManageMessage), 
                    nameof(ManageIcon), 
                    nameof(ManageButtonText)
                );

                // Keeps the padlock in step with account data, using the same rule as in the
                // constructor.
                NavItemVm.ShowAddonPadlock = !Account.Instance.HasIdProtect;
            };
            // A language switch only re-raises text properties; the translatable objects produce
            // the new language when bindings read them again.
            L.LocaleChanged += (s, e) => InitText();
        }

        /// <summary>
        /// These hold translatable objects rather than strings, so the same objects stay valid
        /// across languages and only need a change notification.
        /// </summary>
        public ITranslatable SetupTitle { get; private set; } =
            SsTranslations.Account.IdentityProtection.PageTitle;
        public ITranslatable SetupMessage { get; private set; } =
            SsTranslations.Account.IdentityProtection.Section0_Desc;

        public ITranslatable GetStartedButtonText { get; private set; } =
            SsTranslations.Account.IdentityProtection.Bottom_Button;

        private void InitText()
        {
            OnPropertyChanged(
                nameof(SetupTitle),
                nameof(SetupMessage),
                nameof(ManageButtonText),
                nameof(ManageMessage),
                nameof(GetStartedButtonText),
                nameof(ManageTitle)
            );

            // Icons is assigned in the constructor before this handler is attached, so the
            // null-conditional only matters if InitText is reached some other way.
            Icons?.ForEach(p => {
                p.InvalidateLocale();
            });
        }

        private void GetStarted(object parameter = null)
        {
            // If the restriction check on the shared instance returns false, nothing happens;
            // otherwise the button follows the same path as Manage.
            if (!UserEnvironment.CanPreformRestrictionCheck(IdentityViewModel.Instance)) return;
            ManageOrReactivate();
        }


        /// <summary>
        /// Updates opacity of icons based on the selected value.
        /// </summary>
        private void UpdateIconOpacities(IdProtectIconItem selectedItem)
        {
            // A null selection resets every icon to Normal; otherwise the selected item becomes
            // Selected and each other item Faded.
            if (Icons == null)
                return;
            foreach (var icon in Icons)
            {
                if (selectedItem == null)
                {
                    icon.GuiMode = IdProtectIconItemMode.Normal;
                }
                else
                {
                    icon.GuiMode = selectedItem == icon
                        ? IdProtectIconItemMode.Selected
                        : IdProtectIconItemMode.Faded;
                }
            }
        }

        private void ManageOrReactivate(object parameter = null)
        {
            // For example, an active addon opens the dashboard with the VIEW action and no origin;
            // an expired or never-bought addon opens the order page tagged with the renew origin.
            if (Account.Instance.HasIdProtectAndNotExpired)
                SSApp.AppState.WebsiteLinks
                    .LoginToWebsite(SS_URL.ID_PROTECT_DASHBOARD, SS_URL_ORIGIN.NULL, SS_URL_ACTION.VIEW);
            else
                SSApp.AppState.WebsiteLinks
                    .LoginToWebsite(SS_URL.ID_PROTECT_ORDER, SS_URL_ORIGIN.LoginAndRenewCurrentSubscription_IdentityProtectionView);
        }

        public void ShowInAppUpgradeLightBox(Addon addon, Action closedCallback)
        {
            // This instance is handed to the purchase view model along with three feature lines
            // and the header subtexts.
            MainWindowViewModel.Instance.ShowInAppPurchaseLightbox(new InAppPurchaseViewModel(this, addon,
                    SsTranslations.InAppPurchase.Header.LeftSubtext__Desc, SsTranslations.InAppPurchase.Header.RightSubtext__Desc,
                    new[]
                    {
                        SsTranslations.InAppPurchase.Feature1_Desc, 
                        SsTranslations.InAppPurchase.Feature2_Desc, 
                        SsTranslations.InAppPurchase.Feature3_Desc
                    }),
                () =>
                {
                    // The caller's callback runs first, then the user is sent to the dashboard or
                    // order page according to the account state when the dialog closes.
                    closedCallback?.Invoke();
                    ManageOrReactivate();
                });
        }

        public void ShowPremiumFeatureUpgradeLightBox(Action closedCallback)
        {
            ITranslatable description = null;
            var isChildAccount = Account.Instance.IsChildAccount;
            // Child accounts get Message5; other accounts get Message3 if paid, or Message4 with
            // the brand name added if not. The same child flag is also passed to the lightbox.
            if (isChildAccount)
            {
                description = SsTranslations.IdentityProtection.Message5.args(Environment.NewLine);
            }
            else
            {
                description = Account.Instance.IsPaid ? SsTranslations.IdentityProtection.Message3.args(Text.BrandDisplayNameEdition.Translation, Environment.NewLine) : SsTranslations.IdentityProtection.Message4.args(Text.BrandDisplayNameEdition.Translation, Environment.NewLine, Config.Instance.BrandDisplayName);
            }
            
            MainWindowViewModel.Instance.ShowPremiumFeatureUpgradeLightbox(
                AppFeatures.IdentityProtection.Name, 
                SsTranslations.Universal.Notifications.UpgradeNow, 
                description,
                SsTranslations.IdentityProtection.Message1, 
                SS_URL.ID_PROTECT_ORDER,
                SS_URL_ORIGIN.UpgradeNow_PremiumFeatureUpgradeLightBox_IdentityProtection,
                isChildAccount,
                closedCallback
            );
        }

        public void ShowAddonExpiredLightBox(Action closedCallback)
        {
            // Points the renewal at the renew URL with the IdProtect plan code and the same renew
            // origin used by ManageOrReactivate.
            MainWindowViewModel.Instance.ShowAddonExpiredLightbox(AppFeatures.IdentityProtection.Name,
                SsTranslations.Account.IdentityProtection.Message6_Title,
                SsTranslations.Account.IdentityProtection.Message6_Desc.args(Config.Instance.BrandDisplayName),
                SsTranslations.IdentityProtection.Message2.args(Config.Instance.BrandDisplayName),
                PlanCodes.IdProtect,
                SS_URL.ID_PROTECT_RENEW,
                SS_URL_ORIGIN.LoginAndRenewCurrentSubscription_IdentityProtectionView,
                closedCallback);

            // Tracked after the lightbox is requested, so the event is recorded whenever this
            // method runs, whatever the user does next.
            AppCenterHelper.TrackEvent("UpgradeAddonExpiredWindow_ShownTo_User",
                filter: AccountTypeFilter.FreeAndPaid,
                autoPrefix: true);
        }

        /// <summary>
        /// Free and trial users both see the same premium upgrade lightbox.
        /// </summary>
        public void ShowFreeUserPaywallLightBox(Action closedCallback)
            => ShowPremiumFeatureUpgradeLightBox(closedCallback);

        public void ShowTrialUserPaywallLightBox(Action closedCallback)
            => ShowPremiumFeatureUpgradeLightBox(closedCallback);

        public void SetAddonOrderedTimestamp()
        {
            // Stores the current UTC time as a Unix timestamp cast to long;
            // HasOrderedAddonWithin24Hours reads this timing through UIState.
            UIState.Instance.IdProtectAddonOrderPlacedUtc = (long)DateTime.UtcNow.ToUnixTimestamp(DateTimeKind.Utc);
            // The save is started but not awaited, so this method returns before the state is
            // written.
            UIState.SaveInstanceAsync();
        }

        public void ShowOrderPendingLightbox(Action closedCallback)
        {
            // The processing dialog's own close action hides the current lightbox; the caller's
            // closedCallback is carried by the LightBoxInfo instead.
            var lightbox = new InAppPurchaseOrderProcessing(SsTranslations.Account.IdentityProtection.PageTitle, SS_URL_ORIGIN.IdentityProtection_InAppPurchaseOrderProcessing_Lightbox,
                () =>
                {
                    CloseLightBox();
                });

            // Assigning a new LightBoxInfo raises CurrentLightBox, which is how the view learns to
            // show the pending-order dialog.
            CurrentLightBox = new LightBoxInfo(lightbox, true, true, false, closedCallback);
        }

        private void CloseLightBox(object parameter = null)
        {
            // The setter accepts null, so the check avoids a null access; closing only sets Show
            // to false and leaves the object in place.
            if (_currentLightBox == null) return;
            _currentLightBox.Show = false;
        }
    }
}
