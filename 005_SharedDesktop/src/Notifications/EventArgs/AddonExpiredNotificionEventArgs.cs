/*
 * Marketing toast for an expired add-on. It carries translatable title, message, button and image
 * captions, an image name and the button's callback, all fixed at construction.
 */
using System;

namespace SharedDesktop.Notifications.EventArgs
{
	public class AddonExpiredNotificionEventArgs : AbstractToastNotificationEventArgs
	{
		public GetText.ITranslatable Title { get; }

		public GetText.ITranslatable Message { get; }

		public GetText.ITranslatable ButtonText { get; }

		public string AddonImageName { get; }

		public GetText.ITranslatable ImageText { get; }

		public GetText.ITranslatable ImageTextEmphasised { get; }

		public Action ButtonAction { get; }

		/// <summary>
		/// The key is "addon-expiry-upsell-" plus keyName, for example "addon-expiry-upsell-vpn"
		/// for keyName "vpn", so each add-on gets a distinct key.
		/// </summary>
		public AddonExpiredNotificionEventArgs(string keyName, GetText.ITranslatable title, GetText.ITranslatable imageText, GetText.ITranslatable imageTextEmphasised, GetText.ITranslatable message, GetText.ITranslatable buttonText, string addonImageName, Action buttonAction) 
			: base("addon-expiry-upsell-" + keyName)
		{
			// As Marketing, NotificationManager suppresses it when marketing messages are turned
			// off.
			this.NotificationType = NotificationType.Marketing;

			// A null timeout replaces the base 20 s default.
			this.TimeoutMs = null;

			this.Title = title;
			this.Message = message;
			this.ButtonText = buttonText;
			this.AddonImageName = addonImageName;
			this.ImageText = imageText;
			this.ImageTextEmphasised = imageTextEmphasised;

			this.ButtonAction = buttonAction;
		}
	}
}
