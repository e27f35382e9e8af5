/*
 * Password-vault toast carrying a CanAutoLock flag. It has no timeout default, so the caller must
 * pass one or null.
 */
namespace SharedDesktop.Notifications.EventArgs
{
	public class PwdVaultAutoLockEventArgs : AbstractToastNotificationEventArgs
	{
		public bool CanAutoLock { get; set; }

		public PwdVaultAutoLockEventArgs(bool canAutoLock, int? timeoutMs)
			: base("pwd-vault-auto-lock-tray-notification")
		{
			this.NotificationType = NotificationType.PwdVault;
			this.TimeoutMs = timeoutMs;
			this.CanAutoLock = canAutoLock;
		}
	}
}
