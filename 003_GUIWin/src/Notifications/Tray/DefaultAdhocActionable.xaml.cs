/*
 * Shows a tray notification with an action button, built from
 * DefaultActionableNotificationEventArgs. The title, subtitle, subtitle colour, body, the texts of
 * both buttons and the icon are all read through from the args. The action button runs the args'
 * optional ButtonAction, then raises CloseNotification and Actioned. The close button raises only
 * CloseNotification. Locale changes re-raise every translatable text property.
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
using SharedDesktop.Notifications.EventArgs;
using GetText;
using GUI.Win.Util;
using Garleria.WPF;

namespace GUI.Win.Notifications.Tray
{
    public partial class DefaultAdhocActionable : UserControl, INotification, INotifyPropertyChanged
    {
        private readonly DefaultActionableNotificationEventArgs _args;
        public AbstractToastNotificationEventArgs Args => _args;
        public event EventHandler CloseNotification;
        public event EventHandler Actioned;
        public event PropertyChangedEventHandler PropertyChanged;

        // what you see
        public ITranslatable Title => _args.Title;
        public ITranslatable Subtitle => _args.Subtitle;
        /// <summary>
        /// The colour choice comes from the args and is not refreshed on locale change.
        /// </summary>
        public DefaultNotificationForeground SubtitleForeground => _args.SubtitleForeground;
        public ITranslatable Text => _args.Text;
        public ITranslatable ButtonText => _args.ButtonText;
        public ITranslatable CloseButtonText => _args.CloseButtonText;
        /// <summary>
        /// A plain string passed through from the args for the XAML to bind to.
        /// </summary>
        public string Icon => _args.Icon;

        // commands
        public ICommand CloseCommand { get; }
        public ICommand ButtonCommand { get; }

        public DefaultAdhocActionable(DefaultActionableNotificationEventArgs args)
        {
            InitializeComponent();

            _args = args;

            CloseCommand = new RelayCommand(Close);
            ButtonCommand = new RelayCommand(ButtonAction);
            LayoutRoot.DataContext = this;

            // SubtitleForeground and Icon are left out because they do not depend on the locale.
            this.ListenForLocaleChanges((s, e) => OnPropertyChanged(
                nameof(Title), nameof(Subtitle), nameof(Text), nameof(ButtonText), nameof(CloseButtonText)
            ));
        }

        #region non-bound

        private void Close(object parameter = null)
        {
            OnCloseNotification();
        }

        /// <summary>
        /// Unlike DefaultAdhoc's click handling, a null ButtonAction still closes the notification
        /// and raises Actioned, because the null-conditional call only skips the invoke.
        /// </summary>
        private void ButtonAction(object parameter = null)
        {
            _args.ButtonAction?.Invoke();

            // If ButtonAction throws, neither of these events is raised.
            OnCloseNotification();
            OnActioned();
        }


        #endregion

        #region interface implementation
        protected virtual void OnCloseNotification()
        {
            CloseNotification?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// One PropertyChanged event is raised per name.
        /// </summary>
        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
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
