/*
 * Renewal-type toast keyed "not-renewed-subscription" with a null timeout.
 */
namespace SharedDesktop.Notifications.EventArgs
{
	public class NotRenewedSubscriptionEventArgs : AbstractToastNotificationEventArgs
	{
		public NotRenewedSubscriptionEventArgs() :
			base("not-renewed-subscription")
		{

			this.TimeoutMs = null;
			// Filtered by ShowRenewalsMessages.
			this.NotificationType = NotificationType.Renwals;
		}
	}
}
