/*
 * Lightweight toast with title, text, and optional click and cancel callbacks, keyed
 * "simple-notification-" plus keyName.
 */
using System;

namespace SharedDesktop.Notifications.EventArgs
{
	[Serializable]
	public sealed class SimpleToastNotificationEventArgs : AbstractToastNotificationEventArgs
	{
		public GetText.ITranslatable Title { get; set; }

		public GetText.ITranslatable Text { get; set; }

		public Action ClickAction { get; set; }

		public Action CancelAction { get; set; }

		/// <summary>
		/// The timeout defaults to 10000 ms, shorter than the base 20000 ms. Both callbacks may be
		/// left null. For example, keyName "api-error" gives the key
		/// "simple-notification-api-error".
		/// </summary>
		public SimpleToastNotificationEventArgs(string keyName, NotificationType notificationType, GetText.ITranslatable title, GetText.ITranslatable text, Action clickAction = null, Action cancelAction = null, int? timeout = 10000)
			: base("simple-notification-" + keyName)
		{
			this.Title = title;
			this.Text = text;
			this.ClickAction = clickAction;
			this.CancelAction = cancelAction;
			this.NotificationType = notificationType;
			this.TimeoutMs = timeout;
		}
	}
}
