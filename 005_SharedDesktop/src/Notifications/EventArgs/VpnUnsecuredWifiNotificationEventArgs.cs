/*
 * VPN-type toast keyed "unsecured-wifi-vpn-notification", filtered by ShowVpnMessages. Its timeout
 * defaults to null.
 */
namespace SharedDesktop.Notifications.EventArgs
{
	public class VpnUnsecuredWifiNotificationEventArgs : AbstractToastNotificationEventArgs
	{
		public VpnUnsecuredWifiNotificationEventArgs(int? timeoutMs = null)
			: base("unsecured-wifi-vpn-notification")
		{
			this.NotificationType = NotificationType.Vpn;
			this.TimeoutMs = timeoutMs;
		}
	}
}
