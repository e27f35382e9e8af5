using System.Windows;
using GetText;
using GUI.Win.Notifications.Args;
using GUI.Win.Notifications.Tray;
using SharedDesktop.Notifications.EventArgs;
using Utilizr.Logging;

namespace GUI.Win.Notifications
{
    public static class NotificationFactory
    {
        /// <summary>
        /// Maps args to a tray view; null means nothing is shown, either for an unknown type or an
        /// evaluation view that can no longer show.
        /// </summary>
        public static UIElement GetUiForNotification(AbstractToastNotificationEventArgs args)
        {
            // Cases are tried top to bottom, so args matching two cases get the first view.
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
                    // Returning null here has the same effect as an unknown type.
                    return evaluationEnding.CanStillShow ? evaluationEnding : null;
                case SimpleToastNotificationEventArgs simple:
                    // The fifth argument is true only for the Error type.
                    return new DefaultAdhoc(new DefaultNotificationEventArgs(simple.KeyName, simple.NotificationType, simple.Title, simple.Text,
                        simple.NotificationType == NotificationType.Error, simple.TimeoutMs, simple.ClickAction));
                case WebShieldBlockedEventArgs blocked:
                    return new DefaultAdhoc(new DefaultNotificationEventArgs(blocked.KeyName, blocked.NotificationType,
                        blocked.IsWarning ? L._i("Website warning") : L._i("Website blocked"),
                        L._i("{0} ({1}) was blocked for {2}.", () => L.args(blocked.Website, blocked.CategoryText?.Translation, blocked.ProcessName)),
                        !blocked.IsWarning, blocked.TimeoutMs));
                case VpnUnsecuredWifiNotificationEventArgs wifi:
                    return new DefaultAdhoc(new DefaultNotificationEventArgs(wifi.KeyName, wifi.NotificationType, L._i("Unsecured Wi-Fi"),
                        L._i("You joined an unsecured Wi-Fi network, so the VPN has connected to protect you."), false, wifi.TimeoutMs));
                default:
                    // Unknown types are logged, not thrown.
                    Log.Info("NotificationFactory", $"No tray view for {args.GetType().Name}");
                    return null;
            }
        }
    }
}
