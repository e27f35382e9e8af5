/*
 * Describes one startup program for display and binding: its name, publisher, icon, the storage
 * records behind it, and flags for enabled, busy, updated, pending deletion and the outcome of a
 * state change. Setting IsEnabled to a new value raises PropertyChanged and then StateChanged, so
 * a listener can act on the toggle. UpdateEnabledState and RevertEnabledState change the flag and
 * notify bindings without raising StateChanged. Two instances are equal when their names match
 * once an executable extension is dropped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using SystemToolsWindows.Certificate;
using Utilizr.FileSystem;

namespace SystemToolsWindows.StartupItems
{
	[DataContract]
	[DebuggerDisplay("Name = {Name}")]
	public class StartupProgramEventArgs : EventArgs, System.ComponentModel.INotifyPropertyChanged
	{
		#region Public property rising PropertyChanged implementation
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		#endregion

		private CertificateInfo _certificateInfo;
		[DataMember]
		public CertificateInfo CertificateInfo
		{
			get { return _certificateInfo; }
			set
			{
				_certificateInfo = value;
				OnPropertyChanged(nameof(CertificateInfo));
				// Publisher follows the certificate, so setting a certificate overwrites any
				// Publisher set earlier. A null certificate clears Publisher to null, and both
				// changes raise PropertyChanged.
				Publisher = value?.Publisher;
			}
		}

		private string _publisher;
		[DataMember]
		public string Publisher
		{
			get { return _publisher; }
			set
			{
				_publisher = value;
				OnPropertyChanged(nameof(Publisher));
			}
		}

		private string _name;
		[DataMember]
		public string Name
		{
			get { return _name; }
			set
			{
				_name = value;
				OnPropertyChanged(nameof(Name));
			}
		}

		private List<StartupProgramData> _data;
		[DataMember]
		public List<StartupProgramData> Data
		{
			get { return _data; }
			set
			{
				_data = value;
				OnPropertyChanged(nameof(Data));
			}
		}

		private bool _isEnabled;
		[DataMember]
		public bool IsEnabled
		{
			get { return _isEnabled; }
			set
			{
				// Returns early on an unchanged value, so setting the same state again neither
				// notifies nor raises StateChanged.
				if (_isEnabled == value)
					return;

				_isEnabled = value;

				OnPropertyChanged(nameof(IsEnabled));
				// StateChanged fires after the property notification, so listeners already see the
				// new value on the object.
				OnStateChanged();
			}
		}

		private bool _isUpdated;
		[DataMember]
		public bool IsUpdated
		{
			get { return _isUpdated; }
			set { _isUpdated = value; OnPropertyChanged(nameof(IsUpdated)); }
		}

		private byte[] _iconData;
		[DataMember]
		public byte[] IconData
		{
			get { return _iconData; }
			set
			{
				_iconData = value;
				OnPropertyChanged(nameof(IconData));
			}
		}

		private string _iconDataPath;
		[DataMember]
		public string IconDataPath
		{
			get { return _iconDataPath; }
			set
			{
				_iconDataPath = value;
				OnPropertyChanged(nameof(IconDataPath));
			}
		}

		private bool _isBusy;
		[DataMember]
		public bool IsBusy
		{
			get { return _isBusy; }
			set
			{
				_isBusy = value;
				OnPropertyChanged(nameof(IsBusy));
			}
		}

		private string _tooltipString;
		[DataMember]
		public string TooltipString
		{
			get { return _tooltipString; }
			set
			{
				_tooltipString = value;
				OnPropertyChanged(nameof(TooltipString));
			}
		}

		private bool _stateChangeSuccessful;
		[DataMember]
		public bool StateChangeSuccessful
		{
			get { return _stateChangeSuccessful; }
			set
			{
				_stateChangeSuccessful = value;
				OnPropertyChanged(nameof(StateChangeSuccessful));
			}
		}

		private bool _pendingDelete;
		[DataMember]
		public bool PendingDelete
		{
			get { return _pendingDelete; }
			set
			{
				_pendingDelete = value;
				OnPropertyChanged(nameof(PendingDelete));
			}
		}

		public event EventHandler StateChanged;

		/// <summary>
		/// Flips the current flag, for example true becomes false, through UpdateEnabledState. The
		/// undo therefore does not start another toggle through StateChanged listeners.
		/// </summary>
		public void RevertEnabledState()
		{
			UpdateEnabledState(!IsEnabled);
		}

		/// <summary>
		/// Writes the field directly, which skips both the setter's equality check and
		/// StateChanged. PropertyChanged for IsEnabled is raised even when the value is unchanged.
		/// </summary>
		public void UpdateEnabledState(bool originalState)
		{
			_isEnabled = originalState;
			OnPropertyChanged(nameof(IsEnabled));
		}

		public override bool Equals(object obj)
		{
			var other = obj as StartupProgramEventArgs;
			if (other == null)
				return false;

			// Equality rests on Name alone, so "app.exe" and "app" can match. GetHashCode below is
			// built to agree with this.
			return ExecutableExtensionRemover.NamesMatchWithoutExecutableExtension(other.Name, Name);
		}

		public override int GetHashCode()
		{
			// Hashes the name as Equals compares it, without an executable extension and ignoring
			// case; a null Name hashes the same as an empty one.
			return StringComparer.OrdinalIgnoreCase.GetHashCode(ExecutableExtensionRemover.RemoveExtension(Name ?? string.Empty));
		}

		protected virtual void OnStateChanged()
		{
			StateChanged?.Invoke(this, new EventArgs());
		}

		protected virtual void OnPropertyChanged(params string[] propertyNames)
		{
			foreach (var prop in propertyNames)
				PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(prop));
		}
	}
}
