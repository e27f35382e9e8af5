/*
 * Marketing toast keyed "encouragement" carrying translatable title, message and button text, an
 * icon name and the button callback.
 */
using System;

namespace SharedDesktop.Notifications.EventArgs
{
	public class EncouragementNotificationEventArgs : AbstractToastNotificationEventArgs
	{
		public GetText.ITranslatable Title { get; }

		public GetText.ITranslatable Message { get; }

		public GetText.ITranslatable ButtonText { get; }

		public Action ButtonAction { get; }

		public string Icon { get; }

		public EncouragementNotificationEventArgs(GetText.ITranslatable title, GetText.ITranslatable message, GetText.ITranslatable buttonText, string icon, Action buttonAction) 
			: base("encouragement")
		{
			// A null timeout replaces the base 20 s default.
			this.TimeoutMs = null;
			// Marketing type, so it is hidden when marketing messages are turned off.
			this.NotificationType = NotificationType.Marketing;

			this.Title = title;
			this.Message = message;
			this.ButtonText = buttonText;
			this.ButtonAction = buttonAction;

			this.Icon = icon;
		}
	}
}
