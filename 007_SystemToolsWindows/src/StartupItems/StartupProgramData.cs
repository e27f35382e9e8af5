/*
 * Holds one storage record for a startup entry: the stored value, where it lives, the kind of
 * storage, and for registry entries the value kind and registry view. Each property setter raises
 * PropertyChanged with its own name. Equality compares all five properties. The hash comes from a
 * string built from the same five, so equal records hash alike.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using System.Runtime.Serialization;
using SystemToolsWindows.StartupItems.Type;

namespace SystemToolsWindows.StartupItems
{
	[Serializable]
	[DataContract]
	[DebuggerDisplay("Location = {Location}, RegView = {RegView}")]
	public class StartupProgramData
	{
		#region PropertyChanged implementation.

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raises PropertyChanged once for each given name, in order. Nothing is raised when no
		/// handler is attached.
		/// </summary>
		protected virtual void OnPropertyChanged(params string[] propertyNames)
		{
			foreach (var prop in propertyNames)
				PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(prop));
		}

		#endregion

		private string _data;
		[DataMember]
		public string Data
		{
			get { return _data; }
			set
			{
				_data = value;
				OnPropertyChanged(nameof(Data));
			}
		}

		private RegistryValueKind _regType;
		[DataMember]
		public RegistryValueKind RegType
		{
			get { return _regType; }
			set
			{
				_regType = value;
				OnPropertyChanged(nameof(RegType));
			}
		}

		private RegistryViewType _regView;
		[DataMember]
		public RegistryViewType RegView
		{
			get { return _regView; }
			set
			{
				_regView = value;
				OnPropertyChanged(nameof(RegView));
			}
		}
		
		private StartupProgramType _saveType;
		[DataMember]
		public StartupProgramType SaveType
		{
			get { return _saveType; }
			set
			{
				_saveType = value;
				OnPropertyChanged(nameof(SaveType));
			}
		}

		private string _location;
		[DataMember]
		public string Location
		{
			get { return _location; }
			set
			{
				_location = value;
				OnPropertyChanged(nameof(Location));
			}
		}

		public StartupProgramData()
		{
			
		}

		/// <summary>
		/// For records not stored in the registry, the value kind defaults to Unknown and the view
		/// to Default.
		/// </summary>
		public StartupProgramData(string data, StartupProgramType saveType, string location)
			: this(data, saveType, location, RegistryValueKind.Unknown, RegistryViewType.Default)
		{

		}

		/// <summary>
		/// Assigns through the properties, so each setter runs, though no handler can be attached
		/// yet during construction.
		/// </summary>
		public StartupProgramData(string data, StartupProgramType saveType, string location,
			RegistryValueKind registryType, RegistryViewType registryView)
		{
			Data = data;
			SaveType = saveType;
			Location = location;
			RegType = registryType;
			RegView = registryView;
		}
		
		public override bool Equals(object obj)
		{
			var other = obj as StartupProgramData;
			if (other == null) return false;
			
			// string.Equals compares ordinally and case-sensitively, and two nulls count as equal.
			// Records that differ only in Location casing are therefore unequal.
			return string.Equals(other.Data, Data)
			       && string.Equals(other.Location, Location)
			       && other.SaveType.Equals(SaveType)
			       && other.RegType == RegType
			       && other.RegView == RegView;
		}

		/// <summary>
		/// Formats all five properties into one string and hashes that string. A null Data or
		/// Location formats as empty, so null and "" hash alike even though Equals tells them
		/// apart.
		/// </summary>
		public override int GetHashCode()
		{
			return string.Format("{{Data: {0}, Location: {1}, SaveType: {2}, RegType: {3}, RegView: {4}",
				Data, Location, SaveType, RegType, RegView).GetHashCode();
		}
	}
}
