using System.Windows;
using GUI.Win.Notifications.Args;
using GUI.Win.Notifications.Tray;
using SharedDesktop.Notifications.EventArgs;
using Utilizr.Logging;

namespace GUI.Win.Notifications
{
    /// <summary>
    /// Picks the tray view for a notification. Null means it has nothing to show.
    /// </summary>
    public static class NotificationFactory
    {
        public static UIElement GetUiForNotification(AbstractToastNotificationEventArgs args)
        {
            switch (args)
            {
                case ActivationCompleteEventArgs activation:
                    return new ActivationComplete(activation);
                case DefaultNotificationEventArgs adhoc:
                    return new DefaultAdhoc(adhoc);
                case DefaultActionableNotificationEventArgs actionable:
                    return new DefaultAdhocActionable(actionable);
                case EvaluationTrayNotificationArgs evaluation:
                    var evaluationEnding = new EvaluationEnding(evaluation);
                    return evaluationEnding.CanStillShow ? evaluationEnding : null;
                case SimpleToastNotificationEventArgs simple:
                    return new DefaultAdhoc(new DefaultNotificationEventArgs(simple.KeyName, simple.NotificationType, simple.Title, simple.Text,
                        simple.NotificationType == NotificationType.Error, simple.TimeoutMs, simple.ClickAction));
                default:
                    Log.Info("NotificationFactory", $"No tray view for {args.GetType().Name}");
                    return null;
            }
        }
    }
}
