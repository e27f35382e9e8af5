using System;
using SharedDesktop.Notifications.EventArgs;

namespace GUI.Win.Notifications
{
    /// <summary>
    /// A tray notification's view: the args it shows, and the events the tray icon follows.
    /// </summary>
    public interface INotification
    {
        AbstractToastNotificationEventArgs Args { get; }

        event EventHandler CloseNotification;

        event EventHandler Actioned;
    }
}
