using SharedDesktop.Notifications.EventArgs;

namespace GUI.Win.Notifications.Args
{
    public class EvaluationTrayNotificationArgs : AbstractToastNotificationEventArgs
    {
        public Mode CountdownMode { get; }

        /// <summary>
        /// The base name differs per mode, e.g. TotalAdblock gives
        /// "evaluation-ending-TotalAdblock", so two modes never share it.
        /// </summary>
        public EvaluationTrayNotificationArgs(Mode countdownMode) : base("evaluation-ending-" + countdownMode)
        {
            NotificationType = NotificationType.Renwals;
            CountdownMode = countdownMode;
        }

        public enum Mode
        {
            DefaultCountdown,
            TotalAdblock,
            DataBreach,
            MobileDevices,
            TrackingCookies,
            JunkCleaner,
            BrowserHistory
        }
    }
}
