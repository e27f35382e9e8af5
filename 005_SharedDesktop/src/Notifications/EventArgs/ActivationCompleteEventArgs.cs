using System;

namespace SharedDesktop.Notifications.EventArgs
{
	public class ActivationCompleteEventArgs : AbstractToastNotificationEventArgs
	{
		public ActivationType Type { get; }

		/// <summary>
		/// Only NowTrialViaAutoEnroll gives the key "activation-trial". Every other value gives
		/// "activation-paid".
		/// </summary>
		public ActivationCompleteEventArgs(ActivationType type)
			: base(type == ActivationType.NowTrialViaAutoEnroll ? "activation-trial" : "activation-paid")
		{
			this.NotificationType = NotificationType.Info;
			this.Type = type;
		}

		//Describes how the user became a paid/premium user


		public enum ActivationType
		{
			NowPaid,
			NowTrialViaAutoEnroll,
			// The names the tray view reads.
			FullVersion = NowPaid,
			KeepTrying = NowTrialViaAutoEnroll
		}
	}
}
