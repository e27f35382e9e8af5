using System;

namespace SharedDesktop.Notifications.EventArgs
{
	public sealed class DefaultNotificationEventArgs : AbstractToastNotificationEventArgs
	{
		public GetText.ITranslatable Title { get; }

		public GetText.ITranslatable Text { get; }

		public bool HasRedBanner { get; }

		// This cannot be readonly or set via constructor due to legacy notifications, the UI sets this when creating the tile
		public Action ClickAction { get; set; }

		/// <summary>
		/// The key is prefixed "default-notification-". The caller chooses the type and timeout,
		/// and clickAction can also be set later through the property.
		/// </summary>
		public DefaultNotificationEventArgs(string keyName, NotificationType notificationType, GetText.ITranslatable title, GetText.ITranslatable text, bool hasRedBanner = false, int? timeoutMs = 20000, Action clickAction = null)
			: base("default-notification-" + keyName)
		{
			this.Title = title;
			this.Text = text;
			this.HasRedBanner = hasRedBanner;
			this.NotificationType = notificationType;
			this.TimeoutMs = timeoutMs;
			this.ClickAction = clickAction;
		}
	}
}
