/*
 * General toast with an icon, title, optional subtitle with its colour, body text, an action
 * button and an optional close button caption. The caller chooses its notification type and
 * timeout, so the settings that filter it depend on the caller.
 */
using System;
using System.Runtime.CompilerServices;
using SharedDesktop.Loaders;

namespace SharedDesktop.Notifications.EventArgs
{
	public sealed class DefaultActionableNotificationEventArgs : AbstractToastNotificationEventArgs
	{
		public string Icon { get; }

		public GetText.ITranslatable Title { get; }

		public GetText.ITranslatable Subtitle { get; }

		public DefaultNotificationForeground SubtitleForeground { get; }

		public GetText.ITranslatable Text { get; }

		public GetText.ITranslatable ButtonText { get; }

		public GetText.ITranslatable CloseButtonText { get; }

		public Action ButtonAction { get; }

		/// <summary>
		/// Convenience overload that forwards to the full constructor with no subtitle and the
		/// Default subtitle foreground. All other arguments pass through unchanged.
		/// </summary>
		public DefaultActionableNotificationEventArgs(string keyName, NotificationType notificationType, GetText.ITranslatable title, GetText.ITranslatable text, string icon, GetText.ITranslatable buttonText, Action buttonAction, GetText.ITranslatable closeButtonText = null, int? timeoutMs = 20000)
			: this(keyName, notificationType, title, null, DefaultNotificationForeground.Default, text, icon, buttonText, buttonAction, closeButtonText, timeoutMs)
		{

		}
		/// <summary>
		/// The key is "default-actionable-" plus keyName. The type passed in decides which setting,
		/// if any, can suppress the toast.
		/// </summary>
		public DefaultActionableNotificationEventArgs(string keyName, NotificationType notificationType, GetText.ITranslatable title, GetText.ITranslatable subtitle, DefaultNotificationForeground subtitleForeground, GetText.ITranslatable text, string icon, GetText.ITranslatable buttonText, Action buttonAction, GetText.ITranslatable closeButtonText = null, int? timeoutMs = 20000)
			: base("default-actionable-" + keyName)
		{
			this.Title = title;
			this.Subtitle = subtitle;
			this.SubtitleForeground = subtitleForeground;
			this.Text = text;
			this.ButtonText = buttonText;
			// Null unless the caller supplies a caption.
			this.CloseButtonText = closeButtonText;
			this.ButtonAction = buttonAction;
			this.Icon = icon;
			this.NotificationType = notificationType;
			// Overwrites the base timeout with the argument. Its default of 20000 ms matches the
			// base default, and passing null gives no timeout.
			this.TimeoutMs = timeoutMs;
		}
	}
}
