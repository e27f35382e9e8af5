/*
 * Marketing toast keyed "public-wifi-tray-notification". Its timeout defaults to null, meaning no
 * timeout.
 */
namespace SharedDesktop.Notifications.EventArgs
{
	public class PublicWifiToastNotificationEventArgs : AbstractToastNotificationEventArgs
	{
		public PublicWifiToastNotificationEventArgs(int? timeoutMs = null)
			: base("public-wifi-tray-notification")
		{
			this.TimeoutMs = timeoutMs;
			this.NotificationType = NotificationType.Marketing;
		}
	}
}
