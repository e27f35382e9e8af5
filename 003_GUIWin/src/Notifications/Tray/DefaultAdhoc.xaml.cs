/*
 * Shows a general-purpose tray notification whose title, text and red-banner flag come straight
 * from DefaultNotificationEventArgs. Clicking runs the args' ClickAction, then closes the
 * notification and raises Actioned. The close command only raises CloseNotification. Locale
 * changes re-raise Title and Text so the bound translations refresh.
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
    public partial class DefaultAdhoc : UserControl, INotification, INotifyPropertyChanged
    {
        private readonly DefaultNotificationEventArgs _args;
        public AbstractToastNotificationEventArgs Args => _args;
        public event EventHandler CloseNotification;
        public event EventHandler Actioned;
        public event PropertyChangedEventHandler PropertyChanged;

        // what you see
        public ITranslatable Title => _args.Title;
        public ITranslatable Text => _args.Text;
        public bool HasRedBanner => _args.HasRedBanner;

        /// <summary>
        /// Passed through from the args and may be null; DoClickAction treats null as "the click
        /// does nothing".
        /// </summary>
        public Action ClickAction => _args.ClickAction;
        public ICommand ClickCommand { get; }
        public ICommand CloseCommand { get; }


        public DefaultAdhoc(DefaultNotificationEventArgs args)
        {
            // Layout creation happens before _args is stored. This works because bindings only
            // start reading once LayoutRoot's DataContext is set below.
            InitializeComponent();

            _args = args;

            CloseCommand = new RelayCommand(Close);
            ClickCommand = new RelayCommand(DoClickAction);
            LayoutRoot.DataContext = this;

            // Only Title and Text are refreshed, because HasRedBanner does not vary with the
            // locale.
            this.ListenForLocaleChanges((s, e) => OnPropertyChanged(nameof(Title), nameof(Text)));
        }

        #region non-bound

        private void Close(object parameter = null)
        {
            OnCloseNotification();
        }

        private void DoClickAction(object parameter = null)
        {
            // With no action, the click leaves the notification open and raises neither
            // CloseNotification nor Actioned.
            if (ClickAction == null)
                return;

            // do it
            ClickAction();

            // close out
            Close(null);
            // The order is: the action runs, then CloseNotification, then Actioned. If ClickAction
            // throws, neither event is raised.
            OnActioned();
        }


        #endregion

        #region interface implementation
        /// <summary>
        /// Listeners decide how the notification is removed; this control only signals the request.
        /// </summary>
        protected virtual void OnCloseNotification()
        {
            CloseNotification?.Invoke(this, System.EventArgs.Empty);
        }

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
            Actioned?.Invoke(this, System.EventArgs.Empty);
        }
        #endregion
    }
}
