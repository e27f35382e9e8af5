using System;
using SharedDesktop.Notifications.EventArgs;

namespace GUI.Win.Notifications
{
    /// <summary>
    /// A shown notification view: its args plus close and action signals.
    /// </summary>
    public interface INotification
    {
        AbstractToastNotificationEventArgs Args { get; }

        event EventHandler CloseNotification;

        event EventHandler Actioned;
    }
}
