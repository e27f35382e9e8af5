using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using SystemToolsWindows.Certificate;
using SystemToolsWindows.StartupItems.Type;
using Utilizr.Async;
using Utilizr.FileSystem;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Windows;

namespace SystemToolsWindows.StartupItems
{
	/// <summary>
	/// Lists programs started from the Run keys and Startup folders, plus programs it disabled
	/// earlier, and enables or disables them. Work runs on background threads, events come from
	/// those threads, and _state is locked around every read or change.
	/// </summary>
	public class StartupProgramManagement
	{
		public static string LogCat => nameof(StartupProgramManagement);

		private const string RUN_KEY = @"Software\Microsoft\Windows\CurrentVersion\Run";
		private const string SHELL_FOLDERS_KEY = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders";
		private const string CURRENT_USER = @"HKEY_CURRENT_USER\";
		private const string LOCAL_MACHINE = @"HKEY_LOCAL_MACHINE\";
		private const string USER_STARTUP_VALUE = "Startup";
		private const string COMMON_STARTUP_VALUE = "Common Startup";
		private const string DESKTOP_INI = "desktop.ini";

		private readonly StartupProgramsState _state = new StartupProgramsState();
		/// <summary>
		/// volatile, so the worker threads see flags set from the caller's thread.
		/// </summary>
		private volatile bool _isBusy;
		private volatile bool _stopWork;

		public event EventHandler<StartupProgramLocationScanningEventArgs> StartupItemLocationScanning;
		public event EventHandler<StartupProgramEventArgs> StartupItemFound;
		public event EventHandler<StartupProgramEventArgs> StartupItemStateChanged;

		public bool AllowMultipleStateChange { get; set; }

		public int ItemFoundDelayMs { get; set; }

		public int ItemLocationScanningDelayMs { get; set; }

		public List<string> WhitelistAppsExtra { get; set; } = new List<string>();

		public bool IsBusy => _isBusy;

		public bool StopWork
		{
			get { return _stopWork; }
			set { _stopWork = value; }
		}

		public void StartScanning(string userSID, AsyncCallback callback)
		{
			// Reset so that a stop from an earlier run does not end this scan at once.
			_stopWork = false;
			_isBusy = true;
			AsyncHelper.BeginExecute(() =>
			{
				try
				{
					Scan(userSID);
				}
				finally
				{
					// Cleared even when Scan throws, so IsBusy does not stay set.
					_isBusy = false;
				}
			}, callback);
		}

		public void ApplyStateChange(StartupProgramEventArgs item, bool newStateIsEnabled, string userSID, AsyncCallback callback)
		{
			// With AllowMultipleStateChange set, changes do not mark the manager busy and may run
			// together; they still take turns on the _state lock.
			bool markBusy = !AllowMultipleStateChange;
			if (markBusy)
				_isBusy = true;

			AsyncHelper.BeginExecute(() =>
			{
				try
				{
					ChangeState(item, newStateIsEnabled, userSID);
				}
				finally
				{
					if (markBusy)
						_isBusy = false;
				}
			}, callback);
		}

		public void RemoveDuplicate(StartupProgramEventArgs duplicate, AsyncCallback callback)
		{
			// Always marks the manager busy, whatever AllowMultipleStateChange says.
			_isBusy = true;
			AsyncHelper.BeginExecute(() =>
			{
				try
				{
					lock (_state)
					{
						if (!_state.RemoveDuplicates(duplicate))
							Log.Info(LogCat, "Could not remove the records of {0}", duplicate?.Name);
					}
				}
				finally
				{
					_isBusy = false;
				}
			}, callback);
		}

		private void Scan(string userSID)
		{
			var found = new List<StartupProgramEventArgs>();
			long scanned = 0;

			var runKeys = new List<Tuple<string, RegistryViewType>>
			{
				Tuple.Create(CURRENT_USER + RUN_KEY, RegistryViewType.Default),
			};
			// A 64-bit system keeps separate 64- and 32-bit views of the machine Run key, so both
			// are read; otherwise only the 32-bit view is read.
			if (Platform.Is64BitOS)
				runKeys.Add(Tuple.Create(LOCAL_MACHINE + RUN_KEY, RegistryViewType.Registry64));
			runKeys.Add(Tuple.Create(LOCAL_MACHINE + RUN_KEY, RegistryViewType.Registry32));

			foreach (var runKey in runKeys)
			{
				if (_stopWork)
					return;

				// scanned is the count reached before this location.
				OnLocationScanning(runKey.Item1, scanned);
				foreach (var item in ReadRunKey(runKey.Item1, runKey.Item2, userSID))
				{
					scanned++;
					AddFound(found, item);
				}
			}

			var folders = new[]
			{
				GetStartupFolder(CURRENT_USER, USER_STARTUP_VALUE, userSID, Environment.SpecialFolder.Startup),
				GetStartupFolder(LOCAL_MACHINE, COMMON_STARTUP_VALUE, userSID, Environment.SpecialFolder.CommonStartup),
			};
			// Missing folders are skipped, and a folder that is both the user and the common
			// startup folder is read only once.
			foreach (var folder in folders.Where(f => !string.IsNullOrEmpty(f) && Directory.Exists(f)).Distinct(StringComparer.OrdinalIgnoreCase))
			{
				if (_stopWork)
					return;

				OnLocationScanning(folder, scanned);
				foreach (var item in ReadStartupFolder(folder))
				{
					scanned++;
					AddFound(found, item);
				}
			}

			if (_stopWork)
				return;

			// The state file is reported as the last location before the disabled programs.
			OnLocationScanning(_state.JsonFilePath, scanned);
			List<StartupProgramEventArgs> disabled;
			lock (_state)
			{
				_state.GetAllDisabled(out disabled);
			}
			// A disabled program that has registered itself again is reported as found above.
			foreach (var item in disabled.Where(d => !found.Contains(d)))
			{
				if (_stopWork)
					return;

				OnItemFound(item);
			}
		}

		private void AddFound(List<StartupProgramEventArgs> found, StartupProgramEventArgs item)
		{
			if (_stopWork || IsWhitelisted(item))
				return;

			// Registrations of one program, as judged by Equals, merge into a single entry with
			// several Data records.
			var existing = found.FirstOrDefault(f => f.Equals(item));
			if (existing == null)
			{
				found.Add(item);
				OnItemFound(item);
				return;
			}

			// A new item always holds exactly one Data record, made by NewItem.
			var data = item.Data[0];
			// A record with the same data, location, save type and registry type adds nothing.
			if (existing.Data.Any(d => d.Data == data.Data && d.Location == data.Location && d.SaveType == data.SaveType && d.RegType == data.RegType))
				return;

			existing.Data.Add(data);
			// The existing entry is reported again once it has gained a record.
			OnItemFound(existing);
		}

		private bool IsWhitelisted(StartupProgramEventArgs item)
		{
			// A case-insensitive substring match on the name or on any record's data; an empty
			// list entry matches every item.
			return WhitelistAppsExtra != null && WhitelistAppsExtra.Any(w =>
				item.Name.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0 ||
				item.Data.Any(d => d.Data != null && d.Data.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0));
		}

		private IEnumerable<StartupProgramEventArgs> ReadRunKey(string location, RegistryViewType view, string userSID)
		{
			var items = new List<StartupProgramEventArgs>();
			try
			{
				using (RegistryKey key = view == RegistryViewType.Default
					? RegistryHelper.GetKeyFromPath(location, userSID)
					: RegistryHelper.GetKeyFromPath(location, view == RegistryViewType.Registry32, userSID, false))
				{
					if (key == null)
						return items;

					// The unnamed default value is skipped.
					foreach (string name in key.GetValueNames().Where(n => !string.IsNullOrEmpty(n)))
					{
						RegistryValueKind kind = key.GetValueKind(name);
						// Kept unexpanded so the stored text keeps its variables; only the path
						// used for the certificate and icon is expanded.
						string data = ValueToString(key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames));
						if (string.IsNullOrEmpty(data))
							continue;

						string exe = ExecutableExtensionRemover.GetExecutablePathWithoutArguments(Environment.ExpandEnvironmentVariables(data));
						items.Add(NewItem(name, exe, data,
							new StartupProgramData(data, RegistryStartupProgram.StartupProgramType, location, kind, view)));
					}
				}
			}
			catch (Exception ex)
			{
				// On failure, the values read before the error are still returned.
				Log.Exception(LogCat, ex, "Cannot read startup values of {0} ({1})", location, view);
			}

			return items;
		}

		private IEnumerable<StartupProgramEventArgs> ReadStartupFolder(string folder)
		{
			var items = new List<StartupProgramEventArgs>();
			try
			{
				foreach (string file in FileSystem.GetChildFiles(folder))
				{
					string fileName = Path.GetFileName(file);
					if (fileName.Equals(DESKTOP_INI, StringComparison.OrdinalIgnoreCase))
						continue;

					// FileStartupProgram.Enable finds the moved file by the name plus an executable
					// extension, so only those extensions are left out of the name.
					string name = ExecutableExtensionRemover.FileExtensions.Contains(Path.GetExtension(file).ToLowerInvariant())
						? Path.GetFileNameWithoutExtension(file)
						: fileName;

					items.Add(NewItem(name, file, file,
						new StartupProgramData(file, FileStartupProgram.StartupProgramType, folder)));
				}
			}
			catch (Exception ex)
			{
				Log.Exception(LogCat, ex, "Cannot read startup folder {0}", folder);
			}

			return items;
		}

		private static StartupProgramEventArgs NewItem(string name, string exe, string tooltip, StartupProgramData data)
		{
			return new StartupProgramEventArgs
			{
				Name = name,
				Data = new List<StartupProgramData> { data },
				CertificateInfo = string.IsNullOrEmpty(exe) ? null : new CertificateInfo(exe),
				IconDataPath = exe,
				TooltipString = tooltip,
				IsEnabled = true,
			};
		}

		private static string ValueToString(object value)
		{
			switch (value)
			{
				case null:
					return null;
				case string text:
					return text;
				case string[] lines:
					// A multi-string value becomes one line per entry.
					return string.Join(Environment.NewLine, lines);
				case byte[] bytes:
					// Binary data becomes hex pairs, e.g. bytes 0x1A and 0x2B give "1A-2B".
					return BitConverter.ToString(bytes);
				default:
					return Convert.ToString(value, CultureInfo.InvariantCulture);
			}
		}

		private static string GetStartupFolder(string hive, string valueName, string userSID, Environment.SpecialFolder fallback)
		{
			try
			{
				// The Shell Folders value for the given user. When it is missing or empty, the
				// special folder of the running process is used instead, not the folder of
				// userSID.
				using (RegistryKey key = RegistryHelper.GetKeyFromPath(hive + SHELL_FOLDERS_KEY, userSID))
				{
					if (key?.GetValue(valueName) is string folder && folder.Length > 0)
						return folder;
				}
			}
			catch (Exception ex)
			{
				Log.Exception(LogCat, ex);
			}

			return Environment.GetFolderPath(fallback);
		}

		private void ChangeState(StartupProgramEventArgs item, bool enable, string userSID)
		{
			bool success = true;
			bool anyChanged = false;

			lock (_state)
			{
				foreach (var data in item.Data)
				{
					// File records are moved by FileStartupProgram; all other records are changed
					// in the registry.
					bool changed = data.SaveType == StartupProgramType.File
						? (enable
							? FileStartupProgram.Enable(item, data, _state.FileOutputDirectory)
							: FileStartupProgram.Disable(item, data, _state.FileOutputDirectory))
						: (enable
							? RegistryStartupProgram.Enable(item, data, userSID)
							: RegistryStartupProgram.Disable(item, data, userSID));
					// success holds only if every record changed; anyChanged is set when at least
					// one did.
					success &= changed;
					anyChanged |= changed;
				}

				// What was disabled is recorded even when another registration failed, so it can be
				// enabled again; a record is dropped only once everything is back.
				if (enable)
					success = success && _state.Enable(item);
				else if (anyChanged)
					success = _state.Disable(item) && success;
			}

			// On failure, the item shows the opposite of the requested state.
			item.StateChangeSuccessful = success;
			item.UpdateEnabledState(success ? enable : !enable);
			OnStateChanged(item);
		}

		protected virtual void OnLocationScanning(string location, long scanned)
		{
			StartupItemLocationScanning?.Invoke(this, new StartupProgramLocationScanningEventArgs { Location = location, Scanned = scanned });
			// The delay runs after the event, which paces the listeners, and it runs on the worker
			// thread.
			if (ItemLocationScanningDelayMs > 0)
				Sleeper.Sleep(ItemLocationScanningDelayMs);
		}

		protected virtual void OnItemFound(StartupProgramEventArgs item)
		{
			StartupItemFound?.Invoke(this, item);
			if (ItemFoundDelayMs > 0)
				Sleeper.Sleep(ItemFoundDelayMs);
		}

		protected virtual void OnStateChanged(StartupProgramEventArgs item)
		{
			StartupItemStateChanged?.Invoke(this, item);
		}
	}
}
