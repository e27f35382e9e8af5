/*
 * Shows the tray notification for an evaluation-trial countdown. The CountdownMode from the args
 * selects the image, title, message, button text and what the button does. Any mode not listed,
 * including DefaultCountdown, falls to the default branches. The control listens to locale changes
 * and to AppState.AccountDataUpdated. Both lead to Update, which closes the notification once the
 * account is paid or on the free-scan trial, and otherwise re-raises the bound text properties.
 * The button runs its mode's action inside a logged try/catch, then always closes and raises
 * Actioned. Close also unsubscribes from account updates.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Branding.Desktop;
using GetText;
using static Engine.Win.SSApp;
using GUI.Win.ViewModel;
using GUI.Win.ViewModel.SmartScan;
using SharedDesktop.Notifications.EventArgs;
using SharedDesktop.Notifications.EventArgs.Interface;
using SharedDesktop.Website;
using CyleRia;
using CyleRia.User;
using Utilizr.Logging;
using Garleria.WPF;

namespace GUI.Win.Notifications.Tray
{
    public partial class EvaluationEnding : UserControl, INotifyPropertyChanged, INotificationContingency, INotification
    {
        private readonly Notifications.Args.EvaluationTrayNotificationArgs _args;
        public AbstractToastNotificationEventArgs Args => _args;

        public event EventHandler CloseNotification;
        public event EventHandler Actioned;
        public event PropertyChangedEventHandler PropertyChanged;

        // what you see
        public bool ShowDiscount => Account.Instance.Installed.AddDays(2) < DateTime.UtcNow && Account.Instance.DiscountPercentage > 0;
        /// <summary>
        /// Dividing by 100.0 turns a percentage such as 25 into the fraction 0.25 for formatting.
        /// Integer division would turn it into 0.
        /// </summary>
        public string DiscountText => L._(Strings.SaveWIthPromoCode, Account.Instance.DiscountPercentage / 100.0);
        public string ImageName
        {
            get
            {
                // Unlisted modes, including DefaultCountdown, show the default image.
                switch (_args.CountdownMode)
                {
                    case Notifications.Args.EvaluationTrayNotificationArgs.Mode.TotalAdblock:
                        return BitmapPaths.AT_TotalAdBlock;

                    case Notifications.Args.EvaluationTrayNotificationArgs.Mode.DataBreach:
                        return BitmapPaths.DataBreachChecker;

                    case Notifications.Args.EvaluationTrayNotificationArgs.Mode.MobileDevices:
                        return BitmapPaths.MobileSecurity;

                    case Notifications.Args.EvaluationTrayNotificationArgs.Mode.TrackingCookies:
                        return BitmapPaths.PT_PrivatePlus;

                    case Notifications.Args.EvaluationTrayNotificationArgs.Mode.JunkCleaner:
                        return BitmapPaths.PT_Junk;

                    case Notifications.Args.EvaluationTrayNotificationArgs.Mode.BrowserHistory:
                        return BitmapPaths.PT_Browsers;

                    default:
                        return BitmapPaths.AT_IObit;
                }
            }
        }
        public ITranslatable Title
        {
            get
            {
                switch (_args.CountdownMode)
                {
                    case Notifications.Args.EvaluationTrayNotificationArgs.Mode.TotalAdblock:
                        return L._i(Strings.AT_EvaluationEnding);

                    case Notifications.Args.EvaluationTrayNotificationArgs.Mode.DataBreach:
                        return L._i(Strings.DBC_EvaluationEnding);

                    case Notifications.Args.EvaluationTrayNotificationArgs.Mode.MobileDevices:
                        return L._i(Strings.MobileSecurity);

                    case Notifications.Args.EvaluationTrayNotificationArgs.Mode.TrackingCookies:
                        return L._i(Strings.PrivateBrowsingEvaluatingEnds);

                    case Notifications.Args.EvaluationTrayNotificationArgs.Mode.JunkCleaner:
                        return L._i(Strings.JCEvaluatingEnds);

                    case Notifications.Args.EvaluationTrayNotificationArgs.Mode.BrowserHistory:
                        return L._i(Strings.BrowserPasswordEvaluatingEnds);

                    default:
                        return L._i(Strings.SS_EvaluationEnding);
                }
            }
        }
        /// <summary>
        /// The same expiry subtitle is used for every mode.
        /// </summary>
        public ITranslatable Subtitle => GUI.Win.Util.Text.ExpiresInDays;
        /// <summary>
        /// Returns an already-translated string rather than an ITranslatable, so a locale change
        /// only shows up through the Message notification raised in Update.
        /// </summary>
        public string Message
        {
            get
            {
                switch (_args.CountdownMode)
                {
                    case Notifications.Args.EvaluationTrayNotificationArgs.Mode.TotalAdblock:
                        return L._(Strings.AT_TrayMsg);

                    case Notifications.Args.EvaluationTrayNotificationArgs.Mode.DataBreach:
                        return L._(Strings.DBC_TrayMsg);

                    case Notifications.Args.EvaluationTrayNotificationArgs.Mode.MobileDevices:
                        return L._(Strings.MobileSecurityEvalMsg);

                    case Notifications.Args.EvaluationTrayNotificationArgs.Mode.TrackingCookies:
                        return L._(Strings.PrivateBrowsingEvaluatingMessage);

                    case Notifications.Args.EvaluationTrayNotificationArgs.Mode.JunkCleaner:
                        return L._(Strings.JunkCleanerTrayMsg);

                    case Notifications.Args.EvaluationTrayNotificationArgs.Mode.BrowserHistory:
                        return L._(Strings.JunkCleanerTrayMsg);

                    default:
                        // In default mode, the last day shows the branded text with the brand
                        // display name, and earlier days show the shared trial message. Either one
                        // is then joined to the learn-more line with a newline.
                        var t1 = IsOnLastDay ? L._i(Strings.SS_TrayMsg, () => L.args(Config.Instance.BrandDisplayName)) : GUI.Win.Util.Text.SafeBrandedEvaulationTrialMessage;
                        var t2 = L._(Strings.SS_TrayMsgLearnMore);

                        return t1.Translation + Environment.NewLine + t2;
                }
            }
        }
        public ITranslatable ButtonText
        {
            get
            {
                switch (_args.CountdownMode)
                {
                    case Notifications.Args.EvaluationTrayNotificationArgs.Mode.TotalAdblock:
                    // These two modes share the "learn more" caption.
                    case Notifications.Args.EvaluationTrayNotificationArgs.Mode.MobileDevices:
                        return L._i(Strings.LearnMore);

                    case Notifications.Args.EvaluationTrayNotificationArgs.Mode.DataBreach:
                        return L._i(Strings.SS_SeeMoreDetails);

                    case Notifications.Args.EvaluationTrayNotificationArgs.Mode.TrackingCookies:
                        return L._i(Strings.PrivateBrowsingEvaluatingCTA);

                    case Notifications.Args.EvaluationTrayNotificationArgs.Mode.JunkCleaner:
                        return L._i(Strings.JCEvaluatingCTA);

                    case Notifications.Args.EvaluationTrayNotificationArgs.Mode.BrowserHistory:
                        return L._i(Strings.BrowserPasswordEvaluatingCTA);

                    default:
                        return L._i(Strings.ScanNow);
                }
            }
        }
        public ICommand CloseCommand { get; }
        public ICommand ButtonCommand { get; }

        // what/how to show/hide
        public bool CanStillShow => Account.Instance.IsEvaluationTrial;
        /// <summary>
        /// Expiry counts of 0 or below mean the last day. For example, 1 gives false and 0 gives
        /// true.
        /// </summary>
        public bool IsOnLastDay => Account.Instance.DaysUntilExpiry < 1;
        /// <summary>
        /// True only for DefaultCountdown, not for the unlisted modes that also fall to the default
        /// branches.
        /// </summary>
        public bool InOriginalCountdownMode => _args.CountdownMode == Notifications.Args.EvaluationTrayNotificationArgs.Mode.DefaultCountdown;
        
        public EvaluationEnding(
            Notifications.Args.EvaluationTrayNotificationArgs args)
        {
            _args = args;

            InitializeComponent();
            CloseCommand = new RelayCommand(Close);
            // Exceptions from the mode's action are logged and swallowed, so the notification
            // still closes and Actioned is still raised.
            ButtonCommand = new RelayCommand(obj =>
            {
                try
                {
                    ButtonAction();
                }
                catch (Exception e) { Log.Exception(e, "Error on Evaluation Ending"); }

                Close();
                OnActioned();
            });
            LayoutRoot.DataContext = this;

            // Because Update may close the notification, a locale change can also dismiss it when
            // the account is already paid.
            L.LocaleChanged += (s, b) => Update();
            // This subscription is removed again in Close.
            AppState.AccountDataUpdated += AppState_AccountDataUpdated;
        }

        private void AppState_AccountDataUpdated(object sender, EventArgs e)
        {
            // Update is handed to the application dispatcher through SafeInvoke, so the close and
            // the property notifications run through the UI dispatcher.
            Application.Current.Dispatcher.SafeInvoke(Update);
        }

        private void Update()
        {
            // eg clicking last day notification, buying, then seeing as much fucking product promo/to renew notifs in tray thereafter
            if (Account.Instance.IsPaid || Account.Instance.IsFreeScanTrial)
            {
                Close();
                return;
            }

            // end countdown, from update via The Engine (after buying) 
            OnPropertyChanged(nameof(ShowDiscount), nameof(Title), nameof(Subtitle), nameof(Message), nameof(ButtonText));
        }

        #region non-bound
        /// <summary>
        /// Each mode either opens a website page through the logged-in link helper or switches the
        /// main window to an in-app view and brings that window to focus.
        /// </summary>
        private void ButtonAction()
        {
            switch (_args.CountdownMode)
            {
                case Notifications.Args.EvaluationTrayNotificationArgs.Mode.TotalAdblock:
                    AppState.WebsiteLinks.LoginToWebsite(SS_URL.AT_Overview, SS_URL_ORIGIN.AT_Eval_Notif, SS_URL_ACTION.None);
                    return;

                case Notifications.Args.EvaluationTrayNotificationArgs.Mode.DataBreach:
                    // The view is switched before the window opens, so the window appears already
                    // on the data breach page.
                    MainWindowViewModel.Instance.CurrentView = DataBreachViewModel.Instance.NavItemVm;
                    MainWindowViewModel.OpenMainWindowAndBringIntoFocus();
                    return;

                case Notifications.Args.EvaluationTrayNotificationArgs.Mode.MobileDevices:
                    AppState.WebsiteLinks.LoginToWebsite(SS_URL.StaySafeMobile, SS_URL_ORIGIN.PT_Eval_Notif, SS_URL_ACTION.None);
                    return;

                case Notifications.Args.EvaluationTrayNotificationArgs.Mode.TrackingCookies:
                case Notifications.Args.EvaluationTrayNotificationArgs.Mode.BrowserHistory:
                    var backgroundScanInstance = BrowsersViewModel.Instance;
                    var parent = SmartScanViewModel.Instance;
                    MainWindowViewModel.Instance.CurrentView = backgroundScanInstance.NavItemVm;
                    // A scan starts only if neither this view nor the parent smart scan has
                    // scanned, this view has not started, and the parent is not scanning. This
                    // keeps the button from starting a scan alongside one already run or running.
                    if (!backgroundScanInstance.HasScanned && backgroundScanInstance.ProgressState == ProgressState.NotStarted && !parent.HasScanned && !parent.IsScanning)
                        backgroundScanInstance.StartScan();
                    MainWindowViewModel.OpenMainWindowAndBringIntoFocus();
                    return;

                case Notifications.Args.EvaluationTrayNotificationArgs.Mode.JunkCleaner:
                    var backgroundScanInstance1 = JunkCleanerViewModel.Instance;
                    var parent1 = SmartScanViewModel.Instance;
                    MainWindowViewModel.Instance.CurrentView = backgroundScanInstance1.NavItemVm;
                    if (!backgroundScanInstance1.HasScanned && backgroundScanInstance1.ProgressState == ProgressState.NotStarted && !parent1.HasScanned && !parent1.IsScanning)
                        backgroundScanInstance1.StartScan();
                    MainWindowViewModel.OpenMainWindowAndBringIntoFocus();
                    return;

                default:
                    // DefaultCountdown and any unlisted mode send the user to the buy page.
                    AppState.WebsiteLinks.LoginToWebsite(SS_URL.AFS_Buy, SS_URL_ORIGIN.AS_Eval_Notif, SS_URL_ACTION.None);
                    return;
            }
        }

        /// <summary>
        /// Close can run more than once, for example from Update and then from the button. Removing
        /// a handler that is already gone is a no-op for C# events.
        /// </summary>
        private void Close(object parameter = null)
        {
            CloseNotification?.Invoke(this, EventArgs.Empty);
            AppState.AccountDataUpdated -= AppState_AccountDataUpdated;
        }
        #endregion

        #region interface implementation
        /// <summary>
        /// One PropertyChanged event is raised per name, in the order given.
        /// </summary>
        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var name in propertyNames)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        protected virtual void OnActioned()
        {
            Actioned?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
