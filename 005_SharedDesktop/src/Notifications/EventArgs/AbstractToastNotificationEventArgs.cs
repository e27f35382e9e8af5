/*
 * Base class for tray toast payloads. Each payload carries a key name fixed at construction, a
 * NotificationType that NotificationManager checks against the user's settings, and an optional
 * timeout. Property-change events let a bound view re-read values, for example after a language
 * change.
 */
using System;
using System.ComponentModel;

namespace SharedDesktop.Notifications.EventArgs
{
	[Serializable]
	public abstract class AbstractToastNotificationEventArgs : System.EventArgs, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public NotificationType NotificationType { get; set; }

		public int? TimeoutMs { get; set; }

		public string KeyName { get; private set; }

		public bool UserInitiatedOverrideSilent { get; set; } = false;

		public AbstractToastNotificationEventArgs(string keyName)
		{
			// Derived constructors run after this, so any that assign null or another value
			// replace the 20000 ms default.
			TimeoutMs = 20000; // default timeout is useful even if some derived classes set no timeout
			
			KeyName = keyName;
		}

		public virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Raises one PropertyChanged event per name, in the order given.
		/// </summary>
		protected virtual void OnPropertyChanged(params string[] propertyNames)
		{
			foreach(var propertyName in propertyNames)
			{
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
