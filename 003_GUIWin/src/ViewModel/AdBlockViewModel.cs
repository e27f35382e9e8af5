/*
 * Drives the ad-blocking page through one lazily created instance. The constructor builds the
 * page's navigation entry, keeps that entry's padlock in step with account data, and opens a
 * website link when Install is pressed. The upsell, paywall and expired lightboxes are passed to
 * MainWindowViewModel. The order-pending lightbox is kept locally in CurrentLightBox.
 * SetAddonOrderedTimestamp records when an order was placed, and the account-update handler clears
 * that record once the account reports the ad blocker. HasAnyExtensionInstalled is a separate
 * static check of three browsers for the brand's extension.
 */
using Engine.Win;
using GetText;
using GUI.Win.Model;
using GUI.Win.Notifications.LightBox.Account;
using GUI.Win.Util;
using SharedDesktop.UI;
using SharedDesktop.Website;
using CyleRia;
using CyleRia.Api.Requests;
using CyleRia.User;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Utilizr;
using Utilizr.Conversion;
using Utilizr.Logging;
using Garleria.WPF;
using Garleria.WPF.Model;
using Garleria.WPF.Util;

namespace GUI.Win.ViewModel
{
    public class AdBlockViewModel : ParentViewModel, INavigationProvider, IAddonViewModel, IRestrictedViewModel
    {
        private static AdBlockViewModel _instance = null;
        public static AdBlockViewModel Instance
        {
            get
            {
                // The instance is created on first access. Its constructor subscribes lambdas to
                // app-wide events that are never removed, so this single instance keeps those
                // subscriptions for the life of the process.
                return _instance ?? (_instance = new AdBlockViewModel());
            }
        }

        public GetText.ITranslatable Header { get; } = L._i("Block ads and pop-ups");
        public GetText.ITranslatable Message { get; } = L._i("Velraren SecureLine Ad blocker stops advertisements, pop-ups, sketchy sites, and tracking scripts, for an ad-free web experience.");

        public NavigationItemViewModel NavItemVm { get; }

        /// <summary>
        /// These three flags are get-only and never assigned, so each stays false.
        /// </summary>
        public bool AllowedOnFree { get; }
        public bool AllowedOnTrial { get; }
        public bool AllowedOnExpiredTrial { get; }

        public ICommand InstallButtonCommand { get; }

        public GetText.ITranslatable InstallButtonText { get; } = L._i("Install");
        public GetText.ITranslatable CompatibleText { get; } = L._i("Compatible with:");

        public string AddonPlanCode => PlanCodes.AdBlock;
        /// <summary>
        /// The addon state is read live from Account and UIState on every get, and no change
        /// notification is raised for it here.
        /// </summary>
        public bool HasAddon => Account.Instance.HasAdBlockAndNotExpired;
        public bool HasAddonExpired => Account.Instance.AdBlockUpsellExpired;
        public bool HasOrderedAddonWithin24Hours => UIState.Instance.AdBlockAddonOrderedWithinLast24Hours;

        public SS_URL_ORIGIN InAppPurchaseTrackingBought => SS_URL_ORIGIN.STP_ADBLOCKADDON_APP_PAGE_IAP_BOUGHT_V3;
        public SS_URL_ORIGIN InAppPurchaseTrackingFailed => SS_URL_ORIGIN.STP_ADBLOCKADDON_APP_PAGE_IAP_FAILED_V3;
        public SS_URL_ORIGIN InAppPurchaseTrackingStillProcessing => SS_URL_ORIGIN.STP_ADBLOCKADDON_APP_PAGE_IAP_STILL_PROCESSING_V3;

        /// <summary>
        /// This is true when the brand is not a Total Adblock brand. It decides whether the padlock
        /// can show, whether Install runs the restriction check, and which URL Install opens.
        /// </summary>
        private readonly bool _isAddonForBrand;

        public LightBoxInfo CurrentLightBox
        {
            get => _currentLightBox;
            set
            {
                // object.Equals also handles null on either side, and returning early avoids
                // raising PropertyChanged when the value is unchanged.
                if (object.Equals(_currentLightBox, value))
                {
                    return;
                }

                _currentLightBox = value;
                OnPropertyChanged(nameof(CurrentLightBox));
            }
        }

        /// <summary>
        /// The field starts as an empty LightBoxInfo rather than null, so bindings have an object
        /// to read before any lightbox is shown.
        /// </summary>
        private LightBoxInfo _currentLightBox = LightBoxInfo.Empty();

        private AdBlockViewModel()
        {
            // This must be set before UpdatePadlockState runs below, because that method reads it.
            _isAddonForBrand = !Branding.Desktop.Config.Instance.IsTotalAdblockBrand;

            var description = _isAddonForBrand ?
                L._i("Block ads, intrusive tracking scripts, and more.") :
                L._i("Block ads, intrusive tracking scripts, and scam sites.");

            NavItemVm = new NavigationItemViewModel(View.NavigationItemPages.AdBlock, description, Header, NavCategory.Security, true, View.NavigationIcons.Ads, null);
            // LazyUI defers building the view until it is needed, and the view binds back to this
            // instance.
            NavItemVm.View = new LazyUI(() => new View.AdBlock { DataContext = this });
            NavItemVm.AddonPadlockTooltip = L._i("Available as an in-app {0} purchase", () => L.args(Branding.Desktop.Config.Instance.BrandDisplayName));

            // This sets the padlock from the current account state before any AccountDataUpdated
            // event arrives.
            UpdatePadlockState();

            InstallButtonCommand = new RelayCommand(Install);

            // On every account refresh the padlock is recomputed. Once the account has the ad
            // blocker, the order timestamp written by SetAddonOrderedTimestamp is reset to 0 and
            // saved.
            SSApp.AppState.AccountDataUpdated += (s, e) =>
            {
                UpdatePadlockState();
                if (Account.Instance.HasAdBlock)
                {
                    UIState.Instance.AdBlockAddonOrderPlacedUtc = 0;
                    UIState.SaveInstanceAsync();
                }
            };

            // The ITranslatable text properties are re-raised so that bindings read them again in
            // the new locale.
            L.LocaleChanged += (s, e) => InitText();
        }

        private void InitText()
        {
            OnPropertyChanged(nameof(Header), nameof(Message), nameof(InstallButtonText), nameof(CompatibleText));
        }

        private void UpdatePadlockState()
        {
            // The padlock shows only for addon brands whose account lacks the ad blocker. On a
            // Total Adblock brand it is always hidden. This check uses HasAdBlock, not the
            // expiry-aware HasAddon.
            NavItemVm.ShowAddonPadlock = _isAddonForBrand && !Account.Instance.HasAdBlock;
        }

        private void Install(object parameter = null)
        {
            // The restriction check applies only to addon brands. If it returns false, no link is
            // opened.
            if (_isAddonForBrand && !UserEnvironment.CanPreformRestrictionCheck(this))
            {
                return;
            }

            // Addon brands are sent to the addon page and other brands to the cart, both tagged
            // with the same install origin.
            SSApp.AppState.WebsiteLinks.LoginToWebsite(_isAddonForBrand ? SS_URL.ADBLOCKADDON : SS_URL.ADBLOCKCART, SS_URL_ORIGIN.GUI_ADBLOCK_INSTALL, SS_URL_ACTION.NONE);
        }

        /// <summary>
        /// The method builds probes for Chrome, Firefox and Edge from the brand's extension names
        /// and ids. It returns true as soon as one probe reports its extension installed, and false
        /// if none do or if building the list throws.
        /// </summary>
        public static bool HasAnyExtensionInstalled()
        {
            try
            {
                var brandConfig = Branding.Desktop.Config.Instance;
                var sid = UserEnvironment.UserSID;

                var items = new List<AdBlockProItem>
                {
                    new AdBlockProItem(new SystemToolsWindows.WebData.Implementation.ChromeData(sid), brandConfig.ChromeExtensionName, brandConfig.ChromeExtensionId, false),
                    new AdBlockProItem(new SystemToolsWindows.WebData.Implementation.FirefoxData(sid), brandConfig.FirefoxExtensionName, brandConfig.FirefoxExtensionId, true),
                    new AdBlockProItem(new SystemToolsWindows.WebData.Implementation.EdgeData(sid), brandConfig.EdgeExtensionName, brandConfig.EdgeExtensionId, false)
                };

                // The browsers are checked in list order and the loop stops at the first hit. An
                // exception from one browser is logged and the loop moves on to the next.
                foreach (var item in items)
                {
                    try
                    {
                        item.UpdateState();
                        if (item.IsExtensionInstalled)
                        {
                            return true;
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Exception("GetText:AdBlockViewModel|Check installed extension", e);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Exception("GetText:AdBlockViewModel|Check installed extension", e);
            }

            return false;
        }

        public void ShowInAppUpgradeLightBox(Addon addon, Action closedCallback)
        {
            // This passes the fixed feature list and this instance as the owner, and
            // MainWindowViewModel shows the result with the caller's close callback.
            var lightbox = new InAppPurchaseViewModel(
                   this,
                   addon,
                   I18N.NotifInAppPurchaseLightBoxV3.DescWhatYouGet,
                   L._i("Stop ads, malware ads, malicious sites, & scam calls instantly!"),
                   new ITranslatable[]
                   {
                        L._i("Includes:"),
                        L._i("Protection from devious ads, pop-ups, clickjackers, and other \"malvertisements\""),
                        L._i("Blocking of intrusive tracking scripts"),
                        L._i("Integration with Velraren SecureLine VPN")
                   });

            MainWindowViewModel.Instance.ShowInAppPurchaseLightbox(lightbox, closedCallback);
        }

        public void ShowPremiumFeatureUpgradeLightBox(Action closedCallback)
        {
            ITranslatable desc = null;

            // Child accounts get text asking an organization admin for the feature, and that flag
            // is also passed to the main window below.
            var isFlock = Account.Instance.IsChildAccount;
            if (isFlock)
            {
                desc = L._i("For protection from devious ads, pop-ups, clickjackers, and other malware-ridden 'malvertisements', please ask an organization admin for the Smart Web Protection feature.{0}", () => L.args(Environment.NewLine));
            }
            else
            {
                // Paid accounts get the plain upgrade text. Unpaid accounts get an extra sentence
                // after the line break saying the VPN alone does not include Smart Web Protection.
                desc = Account.Instance.IsPaid ? L._i("For protection from devious ads, pop-ups, clickjackers, and other malware-ridden 'malvertisements', please upgrade to {0}.{1}", () => L.args(Text.BrandDisplayNameEdition.Translation, Environment.NewLine)) :
                     L._i("For protection from devious ads, pop-ups, clickjackers, and other malware-ridden 'malvertisements', please upgrade to {0}.{1}Velraren SecureLine VPN does not include Smart Web Protection.", () => L.args(Text.BrandDisplayNameEdition.Translation, Environment.NewLine, Branding.Desktop.Config.Instance.BrandDisplayName));
            }

            MainWindowViewModel.Instance.ShowPremiumFeatureUpgradeLightbox(View.NavigationItemPages.AdBlock,
                                                                     L._i("Smart Web Protection"),
                                                                     desc,
                                                                     "Upgrade to {0}",
                                                                     SS_URL.ACCOUNT_COMPARISON,
                                                                     SS_URL_ORIGIN.GUI_PREMIUM_FEATURE_UPGRADE_LIGHTBOX,
                                                                     isFlock,
                                                                     closedCallback);
        }

        public void ShowAddonExpiredLightBox(Action closedCallback)
        {
            MainWindowViewModel.Instance.ShowAddonExpiredLightbox(
                View.NavigationItemPages.AdBlock,
                L._i("You no longer have an active {0}", () => L.args(Branding.Desktop.Config.Instance.BrandDisplayName)),
                L._i("Get in-app {0} to stop ads, malware ads, malicious sites, scam calls & more!", () => L.args(Branding.Desktop.Config.Instance.BrandDisplayName)),
                L._i("Get in-app {0}", () => L.args(Branding.Desktop.Config.Instance.BrandDisplayName)),
                "adblock_expired",
                SS_URL.GUI_ADBLOCK_EXPIRED_UPSELL,
                SS_URL_ORIGIN.GUI_ADBLOCK_EXPIRED_UPSELL,
                closedCallback);

            // The expired event is tracked right after the lightbox is requested.
            AppCenterHelper.TrackEvent(TrackingEvents.ADBLOCK_LIGHTBOX_EXPIRED);
        }

        public void ShowFreeUserPaywallLightBox(Action closedCallback)
        {
            // Free users and trial users both see the same premium upgrade lightbox.
            ShowPremiumFeatureUpgradeLightBox(closedCallback);
        }

        public void ShowTrialUserPaywallLightBox(Action closedCallback)
        {
            ShowPremiumFeatureUpgradeLightBox(closedCallback);
        }

        public void SetAddonOrderedTimestamp()
        {
            // The order time is stored as UTC Unix seconds and saved asynchronously. The
            // account-update handler resets it to 0 once the ad blocker appears.
            UIState.Instance.AdBlockAddonOrderPlacedUtc = (long)DateTime.UtcNow.ToUnixTimestamp();
            UIState.SaveInstanceAsync();
        }

        public void ShowOrderPendingLightbox(Action closedCallback)
        {
            // This lightbox is shown locally through CurrentLightBox, not through
            // MainWindowViewModel. Its close action hides CurrentLightBox, and the caller's
            // callback goes to LightBoxInfo.
            var lightbox = new InAppPurchaseOrderProcessing(L._i("Your order is being processed. If you don't have a {0} after 24 hours, <a href=\"{1}\">contact support</a>.",
                                                                () => L.args(Branding.Desktop.Config.Instance.BrandDisplayName, SSApp.AppState.WebsiteLinks.ContactSupport)),
                                                            SS_URL_ORIGIN.STP_ADBLOCKADDON_APP_PAGE_IAP_STILL_PROCESSING_V3,
                                                            () => CloseLightBox()
                                                           );

            CurrentLightBox = new LightBoxInfo(lightbox, true, true, false, closedCallback);
        }

        private void CloseLightBox(object parameter = null)
        {
            // The property starts as an empty info object, but its setter accepts null, so this
            // guard is needed.
            if (CurrentLightBox == null)
            {
                return;
            }

            // The lightbox is hidden by clearing Show rather than replacing the object, so
            // CurrentLightBox keeps its current value.
            CurrentLightBox.Show = false;
        }
    }
}
