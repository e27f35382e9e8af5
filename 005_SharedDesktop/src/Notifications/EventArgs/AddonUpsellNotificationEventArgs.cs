/*
 * Upsell toast for an add-on, holding translatable title, message and button text, an image name
 * and the button callback.
 */
using System;

namespace SharedDesktop.Notifications.EventArgs
{
	public class AddonUpsellNotificationEventArgs : AbstractToastNotificationEventArgs
	{
		public GetText.ITranslatable Title { get; }

		public GetText.ITranslatable Message { get; }

		public GetText.ITranslatable ButtonText { get; }

		public string AddonImageName { get; }

		public Action ButtonAction { get; }

		/// <summary>
		/// The key is "addon-upsell-" plus keyName.
		/// </summary>
		public AddonUpsellNotificationEventArgs(string keyName, GetText.ITranslatable title, GetText.ITranslatable message, GetText.ITranslatable buttonText, string addonImageName, Action buttonAction) 
			: base("addon-upsell-" + keyName)
		{
			// Shown only while ShowNewFeatureUpsellAlerts is on in settings.
			this.NotificationType = NotificationType.NewFeatureUpsell;

			// A null timeout replaces the base 20 s default.
			this.TimeoutMs = null;

			this.Title = title;
			this.Message = message;
			this.ButtonText = buttonText;
			this.AddonImageName = addonImageName;

			this.ButtonAction = buttonAction;
		}
	}
}
