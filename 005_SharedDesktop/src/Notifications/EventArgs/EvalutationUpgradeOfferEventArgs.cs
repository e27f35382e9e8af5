/*
 * Marketing toast keyed "evaluation-upgrade-offer" with a null timeout and an AutoUpgrade flag.
 */
using System;

namespace SharedDesktop.Notifications.EventArgs
{
	public class EvalutationUpgradeOfferEventArgs : AbstractToastNotificationEventArgs
	{
		public bool AutoUpgrade { get; set; }

		public EvalutationUpgradeOfferEventArgs(bool autoUpgrade = false, bool userInitiatedOverrideSilent = false)
			: base("evaluation-upgrade-offer")
		{
			this.NotificationType = NotificationType.Marketing;
			this.TimeoutMs = null;
			AutoUpgrade = autoUpgrade;
			// Copied into the base property, which defaults to false.
			UserInitiatedOverrideSilent = userInitiatedOverrideSilent;
		}
	}
}
