/*
 * Toast describing the current health status. It has a header, three title-and-content label pairs
 * and an optional button.
 */
using System;
using Model = SharedDesktop.Model;

namespace SharedDesktop.Notifications.EventArgs
{
	public class HealthToastNotificationEventArgs : AbstractToastNotificationEventArgs
	{
		public GetText.ITranslatable HeaderTitle { get; set; }

		public GetText.ITranslatable HeaderText { get; set; }

		public Model.HealthStatus HealthStatus { get; set; }

		public GetText.ITranslatable LabelOneTitle { get; set; }

		public GetText.ITranslatable LabelOneContent { get; set; }

		public GetText.ITranslatable LabelTwoTitle { get; set; }

		public GetText.ITranslatable LabelTwoContent { get; set; }

		public GetText.ITranslatable LabelThreeTitle { get; set; }

		public GetText.ITranslatable LabelThreeContent { get; set; }

		public GetText.ITranslatable ButtonText { get; set; }

		public Action ButtonAction { get; set; }

		public bool OpenAppOnButtonAction { get; set; }

		/// <summary>
		/// Only the type and status are set here. The header, labels, button text and action are
		/// assigned afterwards through their setters. The caller picks the type, so which setting
		/// can suppress the toast depends on that choice.
		/// </summary>
		public HealthToastNotificationEventArgs(NotificationType notificationType, Model.HealthStatus health)
			: base("health-tray-notification")
		{
			this.NotificationType = notificationType;
			this.HealthStatus = health;
		}

		/// <summary>
		/// Raises PropertyChanged for the header, the six label texts and OpenAppOnButtonAction so
		/// that a bound view re-reads them. This can be called after the UI language changes
		/// without rebuilding the payload.
		/// </summary>
		public void UpdateForLanguage()
		{
			this.OnPropertyChanged(nameof(HeaderTitle),
								nameof(HeaderText),
								nameof(LabelOneTitle),
								nameof(LabelOneContent),
								nameof(LabelTwoTitle),
								nameof(LabelTwoContent),
								nameof(LabelThreeTitle),
								nameof(LabelThreeContent),
								nameof(OpenAppOnButtonAction));
		}
	}
}
