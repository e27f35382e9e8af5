/*
 * Renewal-type toast with translatable title, message and button text, a gift string and an
 * optional coloured banner. Its properties stay settable after construction.
 */
namespace SharedDesktop.Notifications.EventArgs
{
	public class RenewalNotificationEventArgs : AbstractToastNotificationEventArgs
	{
		public GetText.ITranslatable Title { get; set; }

		public GetText.ITranslatable Message { get; set; }

		public GetText.ITranslatable ButtonText { get; set; }

		public string Gift { get; set; }

		public bool HasBanner { get; set; }

		public GetText.ITranslatable BannerText { get; set; }

		public RenewalBannerColour BannerColour { get; set; }

		/// <summary>
		/// The timeout defaults to null here, overriding the base 20 s.
		/// </summary>
		public RenewalNotificationEventArgs(GetText.ITranslatable title,
											GetText.ITranslatable message,
											GetText.ITranslatable buttonText,
											string gift,
											bool hasBanner,
											GetText.ITranslatable bannerText,
											RenewalBannerColour bannerColour,
											int? timeoutMs = null)
			: base("renewal-tray-notification")
		{
			this.Title = title;
			this.Message = message;
			this.ButtonText = buttonText;

			this.Gift = gift;
			this.HasBanner = hasBanner;
			this.BannerText = bannerText;
			this.BannerColour = bannerColour;

			this.TimeoutMs = timeoutMs;
			// Renwals type, so ShowRenewalsMessages can suppress it.
			this.NotificationType = NotificationType.Renwals;
		}

		/// <summary>
		/// Raises PropertyChanged for the title, message and banner texts plus the
		/// "OpenAppOnButtonAction" name so that bound views re-read them after a language change.
		/// </summary>
		public void UpdateForLanguage()
		{
			this.OnPropertyChanged(nameof(Title),
								nameof(Message),
								nameof(BannerText),
								"OpenAppOnButtonAction");
		}
	}
}
