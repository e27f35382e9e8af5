/*
 * Marketing toast offering early renewal, keyed "early-renewal", with translatable texts, an image
 * name and a button callback set once at construction.
 */
using System;

namespace SharedDesktop.Notifications.EventArgs
{
	public class EarlyRenewalNotificationEventArgs : AbstractToastNotificationEventArgs
	{
		public GetText.ITranslatable Title { get; }

		public GetText.ITranslatable Message { get; }

		public GetText.ITranslatable ButtonText { get; }

		public string ImageName { get; }

		public Action ButtonAction { get; }

		public EarlyRenewalNotificationEventArgs(GetText.ITranslatable title, GetText.ITranslatable message, GetText.ITranslatable buttonText, string imageName, Action buttonAction)
			: base("early-renewal")
		{
			// Suppressed when marketing messages are disabled in settings.
			this.NotificationType = NotificationType.Marketing;

			// A null timeout replaces the base 20 s default.
			this.TimeoutMs = null;

			this.Title = title;
			this.Message = message;
			this.ButtonText = buttonText;
			this.ImageName = imageName;

			this.ButtonAction = buttonAction;
		}
	}
}
