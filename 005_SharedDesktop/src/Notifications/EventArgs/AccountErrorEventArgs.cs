/*
 * Error toast keyed "account-error" with a null timeout, which replaces the base class's 20 s
 * default.
 */
using System;

namespace SharedDesktop.Notifications.EventArgs
{
	public class AccountErrorEventArgs : AbstractToastNotificationEventArgs
	{
		public AccountErrorEventArgs() : base("account-error")
		{
			this.NotificationType = NotificationType.Error;
			this.TimeoutMs = null;
		}
	}
}
