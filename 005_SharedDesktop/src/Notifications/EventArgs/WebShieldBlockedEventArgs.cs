/*
 * Toast describing a web request the web shield blocked or flagged. It records the site, its
 * category and category text, the remote address and port, and the process name and path.
 */
using System;
using SharedDesktop.Model;

namespace SharedDesktop.Notifications.EventArgs
{
	public class WebShieldBlockedEventArgs : AbstractToastNotificationEventArgs
	{
		public string Website { get; set; }

		public GetText.ITranslatable CategoryText { get; set; }

		public string IpAddress { get; set; }

		public int Port { get; set; }

		public string ProcessName { get; set; }

		public string ProcessPath { get; set; }

		public UrlCategory Category { get; set; }

		/// <summary>
		/// Distinguishes a warning from a block for the view.
		/// </summary>
		public bool IsWarning { get; set; }

		public WebShieldBlockedEventArgs(string website, GetText.ITranslatable categoryText, string ipAddress, int port, 
			string processName, string processPath, UrlCategory category, bool isWarning)
			: base("webshield-block")
        {
			// Suppressed when ShowWebShieldAlerts is off.
			this.NotificationType = NotificationType.WebShield;
			// 30 s, overriding the base 20 s default.
			this.TimeoutMs = 30000;

			this.Website = website;
			this.CategoryText = categoryText;
			this.IpAddress = ipAddress;
			this.Port = port;
			this.ProcessName = processName;
			this.ProcessPath = processPath;
			this.Category = category;
			this.IsWarning = isWarning;
        }
	}
}
