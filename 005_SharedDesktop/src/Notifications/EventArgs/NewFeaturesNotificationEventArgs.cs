/*
 * Marketing toast keyed "new-features-tray-notification". Its timeout defaults to null instead of
 * the base 20 s.
 */
namespace SharedDesktop.Notifications.EventArgs
{
	public class NewFeaturesNotificationEventArgs : AbstractToastNotificationEventArgs
	{
		public NewFeaturesNotificationEventArgs(int? timeountMs = null)
			: base("new-features-tray-notification")
		{
			this.NotificationType = NotificationType.Marketing;
			this.TimeoutMs = timeountMs;
		}
	}
}
