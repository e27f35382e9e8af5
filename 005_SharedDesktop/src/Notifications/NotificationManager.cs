/*
 * Central gate for tray toasts. Callers pass a payload, or parameters the manager wraps in one.
 * The manager checks the payload's NotificationType against the user's Settings and raises
 * ShowTrayNotification only when that category is enabled. Close reports come back through
 * NotificationWasClosed and are re-raised as TrayNotificationClosed. The manager also listens to
 * AppState logouts and turns those caused by API errors into an error toast.
 */
using System;
using SharedDesktop.Notifications.EventArgs;
using Utilizr.Logging;

namespace SharedDesktop.Notifications
{
	public class NotificationManager
	{
		/// <summary>
		/// Log category shared by the handlers below.
		/// </summary>
		private static readonly string _logCat = "Notification Manager";

		private AppState _appState;

		public event EventHandler<AbstractToastNotificationEventArgs> ShowTrayNotification;

		public event EventHandler<AbstractToastNotificationEventArgs> TrayNotificationClosed;

		public NotificationManager(AppState appState)
		{
			_appState = appState;

			// The handler stays attached for the manager's lifetime.
			_appState.LoggedOut += (sender, args) =>
			{
				// Exceptions are logged here, not thrown, so a failing toast cannot escape into
				// whatever raised LoggedOut.
				try
				{
					// Only API-error logouts produce a toast. Other reasons pass silently.
					if (args.Reason == LogoutReason.APIError)
					{
						// Error type is never filtered by settings. The text fills {0} with the
						// brand name, {1} with a newline and {2} with the logout message.
						// Arguments are supplied through a lambda so they are evaluated when the
						// string is formatted.
						this.OnShowTrayNotification(new SimpleToastNotificationEventArgs(
							"api-error",
							NotificationType.Error,
							GetText.L._i("Error"),
							GetText.L._i("{0} has encountered an error:{1}{2}", () => GetText.L.args(
								Branding.Desktop.Config.Instance.BrandDisplayName,
								Environment.NewLine,
								args.Message))));
					}
				}
				catch(Exception ex)
				{
					Log.Exception(_logCat, ex, "Notification Manager");
				}
			};
		}

		/// <summary>
		/// Returns false when the payload's category is disabled in settings, and true when the
		/// event was raised.
		/// </summary>
		public bool ShowNotification(AbstractToastNotificationEventArgs args)
		{
			return this.OnShowTrayNotification(args);
		}

		/// <summary>
		/// Wraps the message in an Info-type simple toast titled with the brand display name. Info
		/// is not among the filtered categories, so this returns true. The toast uses the simple
		/// toast's 10 s default timeout.
		/// </summary>
		public bool ShowAdHocNotification(GetText.ITranslatable message, string keyName)
		{
			return this.OnShowTrayNotification(new SimpleToastNotificationEventArgs(
				keyName,
				NotificationType.Info,
				GetText.L._i(Branding.Desktop.Config.Instance.BrandDisplayName),
				message));
		}

		/// <summary>
		/// Checks its own setting first. If that passes, the payload is still VPN-typed, so
		/// ShowVpnMessages must also be on.
		/// </summary>
		public void ShowVpnUnsecuredWifiConnectionAutoConnected(int? timeoutMs = null)
		{
			if (!Settings.Instance.VpnUnsecureWifiConnectionNotifcation)
				return;

			this.OnShowTrayNotification(new VpnUnsecuredWifiNotificationEventArgs(timeoutMs));
		}

		/// <summary>
		/// Builds a WebShield payload from the arguments and returns whether it was raised.
		/// </summary>
		public bool ShowUrlEventNotification(string website, GetText.ITranslatable categoryText, string ipAddress, int port,
			string processName, string processPath, Model.UrlCategory category, bool isWarning)
		{
			return this.OnShowTrayNotification(new WebShieldBlockedEventArgs(website, categoryText, ipAddress, port, processName,
				processPath, category, isWarning));
		}

		/// <summary>
		/// Called by the view when a toast closes. It passes back the same payload that opened it,
		/// so listeners can match it by KeyName or type.
		/// </summary>
		public void NotificationWasClosed(AbstractToastNotificationEventArgs argsThatOpenedTray)
		{
			this.OnTrayNotificationClosed(argsThatOpenedTray);
		}

		/// <summary>
		/// Returns true once the event has been raised, even if nothing is subscribed. Overriding
		/// classes can change the filtering or delivery.
		/// </summary>
		public virtual bool OnShowTrayNotification(AbstractToastNotificationEventArgs args)
		{
			if (!this.CanShowTrayNotification(args.NotificationType))
				return false;

			ShowTrayNotification?.Invoke(this, args);
			return true;
		}

		/// <summary>
		/// Maps eight categories to their settings switches. For example, Marketing with
		/// ShowMarketingMessages off returns false. Any other type, such as Info or Error, is
		/// always allowed here.
		/// </summary>
		public virtual bool CanShowTrayNotification(NotificationType notificationType)
		{
			if (notificationType == NotificationType.Marketing && !Settings.Instance.ShowMarketingMessages)
				return false;

			if (notificationType == NotificationType.NewFeatureUpsell && !Settings.Instance.ShowNewFeatureUpsellAlerts)
				return false;

			if (notificationType == NotificationType.Antivirus && !Settings.Instance.ShowAntivirusMessages)
				return false;

			if (notificationType == NotificationType.SystemBoost && !Settings.Instance.ShowSystemBoostMessages)
				return false;

			if (notificationType == NotificationType.Vpn && !Settings.Instance.ShowVpnMessages)
				return false;

			if (notificationType == NotificationType.Renwals && !Settings.Instance.ShowRenewalsMessages)
				return false;

			if (notificationType == NotificationType.PwdVault && !Settings.Instance.ShowPwdVaultAlerts)
				return false;

			if (notificationType == NotificationType.WebShield && !Settings.Instance.ShowWebShieldAlerts)
				return false;

			return true;
		}

		/// <summary>
		/// Raises the close event with the original payload.
		/// </summary>
		protected virtual void OnTrayNotificationClosed(AbstractToastNotificationEventArgs argsThatOpenedTray)
		{
			this.TrayNotificationClosed?.Invoke(this, argsThatOpenedTray);
		}
	}
}
