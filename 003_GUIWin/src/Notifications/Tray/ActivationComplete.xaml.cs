/*
 * Shows the tray notification that appears once activation finishes, and binds its own properties
 * as the view model for its XAML layout. The message depends on the activation type in the event
 * args: a full-version activation gets a "member since" line with the brand name, and a
 * keep-trying activation gets a countdown built from the account's days until expiry. A footer
 * button appears only for keep-trying; it opens the general settings page and then closes the
 * notification. Closing only raises CloseNotification, so the host that listens for that event is
 * the one that removes the control. A locale change re-raises PropertyChanged for the text
 * properties so the bindings fetch fresh translations.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using GUI.Win.ViewModel;
using GUI.Win.ViewModel.Settings;
using GetText;
using SharedDesktop.Notifications.EventArgs;
using SharedDesktop.Notifications.EventArgs.Interface;
using Branding.Desktop;
using CyleRia.User;
using Garleria.WPF;

namespace GUI.Win.Notifications.Tray
{
    public partial class ActivationComplete : UserControl, INotifyPropertyChanged, INotification
    {
        private readonly ActivationCompleteEventArgs _args;
        /// <summary>
        /// Exposes the stored args through the abstract toast args type.
        /// </summary>
        public AbstractToastNotificationEventArgs Args => _args;
        public event EventHandler CloseNotification;
        public event EventHandler Actioned;
        public event PropertyChangedEventHandler PropertyChanged;

        // what you see
        public ITranslatable Title { get; } = L._i(Strings.ActivatedTitle);
        public ITranslatable ButtonText { get; } = L._i(Strings.Ok);
        public ITranslatable FooterButtonText { get; } = L._i(Strings.RevertToFreeScanTrial);

        /// <summary>
        /// Built on every read rather than cached, so a PropertyChanged for Message picks up both a
        /// new locale and a new expiry count.
        /// </summary>
        public ITranslatable Message
        {
            get
            {
                // full version
                if (_args.Type == ActivationCompleteEventArgs.ActivationType.FullVersion)
                    return L._i(Strings.ActivatedMemberSince, () => L.args(Config.Instance.BrandDisplayName));
                // keep trying
                else
                {
                    // Read from the account at call time, not from the event args.
                    var days = Account.Instance.DaysUntilExpiry;

                    // keep trying - 1+ days left
                    if (days > 0)
                        return L._ip(Strings.ActivatedContinueDay, Strings.ActivatedContinueDays, () => days, () => L.args(days));

                    // keep trying - last day
                    return L._i(Strings.ActivatedContinueToday);
                }
            }
        }

        /// <summary>
        /// Visibility of the footer is decided once by the activation type; it is never re-raised,
        /// because the type cannot change after construction.
        /// </summary>
        public bool ShowFooterButton => _args.Type == ActivationCompleteEventArgs.ActivationType.KeepTrying;

        public ICommand CloseCommand { get; }
        public ICommand FooterCommand { get; }

        public ActivationComplete(
            ActivationCompleteEventArgs args)
        {
            _args = args;

            // InitializeComponent creates LayoutRoot, so it must run before the DataContext
            // assignment below.
            InitializeComponent();

            CloseCommand = new RelayCommand(OnCloseNotification);
            FooterCommand = new RelayCommand(ShowRevertTrial);

            // The DataContext is set on LayoutRoot rather than on the control itself, so the XAML
            // bindings resolve against this instance's properties.
            LayoutRoot.DataContext = this;
            L.LocaleChanged += (s, e) => InitText();
        }

        private void InitText()
        {
            // ShowFooterButton is left out because it does not depend on the locale.
            OnPropertyChanged(nameof(Title), nameof(Message), nameof(ButtonText), nameof(FooterButtonText));
        }

        #region non-binded

        /// <summary>
        /// The command parameter is ignored. The settings page is shown first and the notification
        /// is closed afterwards.
        /// </summary>
        private void ShowRevertTrial(object parameter = null)
        {
            MainWindowViewModel.Instance.ShowSettingsPage(GeneralSettingsViewModel.Instance);
            OnCloseNotification();
        }

        #endregion

        #region interface implementation
        protected virtual void OnCloseNotification(object paramter = null)
        {
            CloseNotification?.Invoke(this, System.EventArgs.Empty);
        }

        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            // Raises a separate PropertyChanged event for each name given.
            foreach (var name in propertyNames)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        protected virtual void OnActioned()
        {
            Actioned?.Invoke(this, System.EventArgs.Empty);
        }
        #endregion
    }
}
