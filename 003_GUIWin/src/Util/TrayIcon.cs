/*
 * Runs the application's notification-area icon: it builds a context menu, creates the icon once
 * no installer process is running, and sends icon and menu clicks to the main window, settings,
 * update check, about box and exit paths. Toast notifications from the notification manager pass a
 * silent-mode check and are then shown as custom balloons on the icon. A background thread waits
 * on the shared ShowApp handle to bring the main window forward, and IsClosing stops it during
 * shutdown. Hidden menu items, shown by holding Shift or Ctrl while the menu opens, zip
 * troubleshooting data onto the desktop or decompress current logs. ExitApp and CloseApp release
 * the icon and then end the process.
 */
using Branding.Desktop;
using Engine.Win;
using Engine.Win.ipc;
using Engine.Win.ipc.Antivirus;
using Engine.Win.ipc.SSApp;
using GetText;
using GUI.Win.Notifications;
using GUI.Win.Notifications.LightBox.App;
using GUI.Win.ViewModel;
using Newtonsoft.Json;
using SharedDesktop.Notifications.EventArgs;
using CyleRia.Products;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Threading;
using AviraLib;
using Utilizr;
using Utilizr.Async;
using Utilizr.Conversion;
using Utilizr.FileSystem;
using Utilizr.Hardware;
using Utilizr.Info;
using Utilizr.Logging;
using H.NotifyIcon;
using H.NotifyIcon.Core;
using Utilizr.VPN;
using Garleria.WPF;
using Garleria.WPF.Model;
using Garleria.WPF.Util;
using Utilizr.Windows;
using static Engine.Win.SSApp;

namespace GUI.Win.Util
{
	public class TrayIcon
	{
		private const string _logCat = "system-tray";

		/// <summary>
		/// Stays null until InitTaskbarIcon succeeds, and is set back to null if creation fails
		/// partway, so every other use checks for null or goes through ?.
		/// </summary>
		private TaskbarIcon _taskbarIcon;
		/// <summary>
		/// Built once in the constructor and handed to the icon when it is created, so the items
		/// added in the constructor are the ones shown.
		/// </summary>
		readonly System.Windows.Controls.ContextMenu _contextMenu;
		private readonly System.Windows.Controls.MenuItem _openMenuItem;
		private readonly System.Windows.Controls.MenuItem _settingsMenuItem;
		private readonly System.Windows.Controls.MenuItem _checkForUpdatesMenuItem;
		private readonly System.Windows.Controls.MenuItem _aboutMenuItem;
		private readonly System.Windows.Controls.MenuItem _exitMenuItem;
		private readonly System.Windows.Controls.MenuItem _troubleshootingMenuItem;
		private readonly System.Windows.Controls.MenuItem _decompressMenuItem;
		private readonly System.Windows.Controls.MenuItem _newsMenuItem;
		/// <summary>
		/// Set by ExitApp and CloseApp and never cleared; read by the ShowApp waiting loop so it
		/// stops reopening the window once shutdown starts.
		/// </summary>
		public bool IsClosing { private set; get; }
		/// <summary>
		/// Raised from inside the background delegate after the retry loop ends, so only once, and
		/// only after icon creation has succeeded.
		/// </summary>
		public event EventHandler Created;
		/// <summary>
		/// Write-only; a value set before the icon exists is dropped, not stored for later.
		/// </summary>
		public Visibility Visbility
		{
			set
			{
				if (_taskbarIcon != null)
					_taskbarIcon.Visibility = value;
			}
		}
		private void InitTaskbarIconAsync()
		{
			AsyncHelper.BeginExecute(() =>
			{
				// Polls while a process named Strings.InstallerProcessName runs, checking once a
				// second; the icon is only created after that. Init failures are retried every 5
				// seconds until one attempt succeeds.
				while (true)
				{
					if (Process.GetProcessesByName(Strings.InstallerProcessName).Length != 0)
					{
						Sleeper.Sleep(1000);
						continue;
					}
					try
					{ 
						// InitTaskbarIcon runs on the dispatcher, so its exception is captured
						// here and rethrown outside, where the outer catch logs it and waits
						// before retrying.
						Exception inEx = null;
						Application.Current.Dispatcher.SafeInvoke(() =>
						{
							try
							{ 
								InitTaskbarIcon();
							}
							catch (Exception ex)
							{
								inEx = ex;
							}
						});
						if (inEx != null)
							throw inEx;
					}
					catch (Exception ex)
					{
						Log.Info(_logCat, Strings.TrayInitFailed + ex.Message);
						Sleeper.Sleep(5000);
						continue;
					}
					break;
				}
				Created?.Invoke(this, EventArgs.Empty);
			});
		}

		private void InitTaskbarIcon()
		{
			// The icon image comes first from embedded resources, then from a file under the app
			// directory; if neither gives bytes, the icon is created with a null image.
			byte[] iconBytes = Loadable<ResourceLoadable>.Instance.Get(Strings.TrayIconIco)?.ToArray();
			if (iconBytes == null)
			{
				var iconPath = PathHelper.Combine(AppInfo.AppDirectory, Strings.UI, Strings.TrayIconFolder, Strings.TrayIconIco);
				if (File.Exists(iconPath))
				{
					iconBytes = File.ReadAllBytes(iconPath);
				}
			}

			System.Drawing.Icon icon = null;
			if (iconBytes != null)
			{
				// The bytes are written to a memory stream and rewound to position 0 so the Icon
				// constructor reads them from the start.
				using (var ms = new MemoryStream())
				{
					ms.Write(iconBytes, 0, iconBytes.Length);
					ms.Position = 0;
					icon = new System.Drawing.Icon(ms);
				}
			}

			try
			{
				_taskbarIcon = new TaskbarIcon
				{
					ContextMenu = _contextMenu,
					Visibility = Visibility.Visible,
					MenuActivation = PopupActivationMode.DoubleClick,
					Icon = icon
				};
				// Made in code, outside any window, so it is put in the notification area here.
				_taskbarIcon.ForceCreate(false);

				// Checked each time the menu opens, using the left-hand keys only. Shift alone
				// shows Troubleshooting; Ctrl alone shows Decompress; Ctrl and Shift together show
				// all three hidden items.
				_taskbarIcon.PreviewTrayContextMenuOpen += (s, e) =>
				{
					var shiftPressed = KeyboardInfo.GetState(KeyboardInfo.LeftShift).IsPressed;
					_troubleshootingMenuItem.Visibility = shiftPressed ? Visibility.Visible : Visibility.Collapsed;

					var ctrlPressed = KeyboardInfo.GetState(KeyboardInfo.LeftCtrl).IsPressed;
					_newsMenuItem.Visibility = ctrlPressed & shiftPressed ? Visibility.Visible : Visibility.Collapsed;
					_decompressMenuItem.Visibility = ctrlPressed ? Visibility.Visible : Visibility.Collapsed;
				};

				_taskbarIcon.TrayLeftMouseUp += (s, e) =>
				{
					OpenMainWindowAndBringIntoFocus();
				};
			}
			catch (Exception ex)
			{
				// The half-built icon is disposed and nulled so the next retry starts fresh, and
				// the exception is rethrown so InitTaskbarIconAsync schedules that retry.
				Log.Exception(_logCat, ex, Strings.CaughtExceptionOnLogging);

				if (_taskbarIcon != null)
				{
					_taskbarIcon.Dispose();
					_taskbarIcon = null;
				}
				
				throw;
			}
		}

		/// <summary>
		/// Order matters: items are created and wired, headers set, then the menu is assembled
		/// before InitTaskbarIconAsync hands it to the icon. Only after that come the notification
		/// hook, the ShowApp waiter and the login-state handlers.
		/// </summary>
		public TrayIcon()
		{
			_openMenuItem = new System.Windows.Controls.MenuItem();
			_openMenuItem.Click += (s, e) => OpenMainWindowAndBringIntoFocus();
			_settingsMenuItem = new System.Windows.Controls.MenuItem();
			_settingsMenuItem.Click += (s, e) => OpenSettings();

			_checkForUpdatesMenuItem = new System.Windows.Controls.MenuItem();
			_checkForUpdatesMenuItem.Click += (s, e) => CheckForUpdates();

			_aboutMenuItem = new System.Windows.Controls.MenuItem();
			_aboutMenuItem.Click += (s, e) => OpenAbout();

			_exitMenuItem = new System.Windows.Controls.MenuItem();
			_exitMenuItem.Click += (s, e) => ExitApp();

			_troubleshootingMenuItem = new System.Windows.Controls.MenuItem();
			// Troubleshooting collection does IPC, WMI queries and file copies, so it is started
			// through BeginExecute rather than run inside the click handler.
			_troubleshootingMenuItem.Click += (s, e) => AsyncHelper.BeginExecute(() => GenerateTroubleshootingData(), null, true);

			_decompressMenuItem = new System.Windows.Controls.MenuItem();
			_decompressMenuItem.Click += (s, e) => DecompressLogcFiles();

			_newsMenuItem = new System.Windows.Controls.MenuItem();
			_newsMenuItem.Click += (s, e) => DoTheNews();

			// Re-running InitText keeps every header in the current language; the handler is never
			// removed.
			L.LocaleChanged += (s, e) => InitText();
			InitText();

			_contextMenu = new ContextMenu();

			_contextMenu.Items.Add(_openMenuItem);
			_contextMenu.Items.Add(_settingsMenuItem);
			_contextMenu.Items.Add(_checkForUpdatesMenuItem);
			_contextMenu.Items.Add(_aboutMenuItem);
			_contextMenu.Items.Add(_exitMenuItem);
			_contextMenu.Items.Add(_troubleshootingMenuItem);
			_contextMenu.Items.Add(_decompressMenuItem);
			_contextMenu.Items.Add(_newsMenuItem);
			// This item exists only when the install options flag is set, and its header is a
			// fixed literal that InitText does not update.
			if (Loadable<InstallOptions>.Instance.ShowDefUpdContext)
			{
				var defUpdMenuItem = new System.Windows.Controls.MenuItem
				{
					Header = "Definition Update"
				};

				defUpdMenuItem.Click += (sender, args) =>
				{
					IpcClients.Invoke<IAntivirusService>((av) =>
					{
						av.Wrapper().PerformDefinitionUpdate();
					});
				};

				_contextMenu.Items.Add(defUpdMenuItem);
			}

			// Icon creation runs in the background, so a notification handled before it finishes
			// has no icon and its balloon is skipped by the ?. call.
			InitTaskbarIconAsync();

			AppState.NotificationManager.ShowTrayNotification += HandleShowTrayNotification;

			AsyncHelper.BeginExecute(() =>
			{
				// Loops for the life of the process: each time ShowApp is signalled, the main
				// window is brought forward unless IsClosing is already set.
				while (true)
				{
					Mutexes.ShowApp.SafeWaitOne();
					if (!IsClosing)
					{
						OpenMainWindowAndBringIntoFocus();
					}
				}
			});

			// Login and logout both refresh which menu items are enabled.
			AppState.LoggedIn += (s, e) => UpdateEnabledState();
			AppState.LoggedOut += (s, e) => UpdateEnabledState();

			UpdateEnabledState();
		}

		/// <summary>
		/// A notification is dropped only when silent mode is on, a full-screen app is detected and
		/// the event was not user-initiated. If the check throws, the error is logged and the
		/// notification is shown anyway.
		/// </summary>
		private void HandleShowTrayNotification(object sender, AbstractToastNotificationEventArgs e)
		{
			// Check if we dont need to show this in silence
			try
			{
				if (Loadable<global::SharedDesktop.Settings>.Instance.EnableSilentMode && WindowHelper.HasDetectedFullScreenApp())
				{
					if (e.UserInitiatedOverrideSilent)
					{
						Log.Info(string.Format("{0} notification is being allowed to show despite Silent Mode acivity due to it being triggered by user input.", e.GetType()));
					}
					else
					{
						Log.Info(_logCat, string.Format("{0} notification is being silenced (gag) due to silent mode activity.", e.GetType()));
						return;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Exception(_logCat, ex, Strings.CaughtExceptionOnLogging);
			}

			ShowReskinnedNotifications(e);

			// Enabled state is refreshed after each notification, including ones that had no UI.
			UpdateEnabledState();
		}

		/// <summary>
		/// Runs on the dispatcher. A null UI from the factory shows nothing; a UI that lacks
		/// INotification raises an exception that the catch below logs.
		/// </summary>
		private void ShowReskinnedNotifications(AbstractToastNotificationEventArgs e)
		{
			Application.Current.Dispatcher.SafeInvoke(() =>
			{
				try
				{
					var lightPopup = NotificationFactory.GetUiForNotification(e);

					if (lightPopup == null)
						return;

					var notification = lightPopup as INotification;

					if (notification == null)
						throw new InvalidOperationException($"{lightPopup.GetType()} does not implement interface {typeof(INotification)}");

					// Declared before it is assigned so the lambda can unsubscribe itself; on
					// close it hides the balloon and reports the close to the notification manager
					// once.
					EventHandler closeHandler = null;
					closeHandler = (sClose, eClose) =>
					{
						_taskbarIcon?.CloseBalloon();
						notification.CloseNotification -= closeHandler;
						AppState.NotificationManager.NotificationWasClosed(e);
					};
					notification.CloseNotification += closeHandler;

					notification.Actioned += (sender, args) =>
					{
						// The tracked event name is prefix + KeyName + suffix, one name for shown
						// and another for actioned.
						AppCenterHelper.TrackEvent(Strings.NotificationEventPrefix + e.KeyName + Strings.NotificationActionedSuffix, null, Engine.Win.AccountTypeFilter.All, true);
					};

					// The shown event is tracked even when the icon is null and no balloon
					// appears.
					_taskbarIcon?.ShowCustomBalloon(lightPopup, PopupAnimation.Slide, e.TimeoutMs);
					AppCenterHelper.TrackEvent(Strings.NotificationEventPrefix + e.KeyName + Strings.NotificationShownSuffix, null, Engine.Win.AccountTypeFilter.All, true);
				}
				catch (Exception ex)
				{
					Log.Exception(_logCat, ex, Strings.CaughtExceptionOnLogging);
				}
			});
		}
		
		/// <summary>
		/// Only About, Settings and Check For Updates depend on login; Open, Exit and the hidden
		/// items stay enabled.
		/// </summary>
		private void UpdateEnabledState()
		{
			Application.Current.Dispatcher.SafeInvoke(() => {
				var enable = AppState.IsLoggedIn;
				_aboutMenuItem.IsEnabled = enable;
				_settingsMenuItem.IsEnabled = enable;
				_checkForUpdatesMenuItem.IsEnabled = enable;
			});
		}

		private void InitText()
		{
			// Headers with {0} get the configured brand name after translation.
			_openMenuItem.Header = L._("Open {0}", Loadable<Config>.Instance.BrandName);
			_settingsMenuItem.Header = L._("{0} Settings", Loadable<Config>.Instance.BrandName);
			_checkForUpdatesMenuItem.Header = L._("Check For Updates");
			_aboutMenuItem.Header = L._("About {0}", Loadable<Config>.Instance.BrandName);
			_exitMenuItem.Header = L._("Exit");
			_troubleshootingMenuItem.Header = L._("Troubleshooting data");
			_decompressMenuItem.Header = L._("Decompress logs");
			_newsMenuItem.Header = L._("News");
		}

		private void OpenMainWindowAndBringIntoFocus()
		{
			Application.Current.Dispatcher.SafeInvoke(MainWindowViewModel.OpenMainWindowAndBringIntoFocus);
		}

		/// <summary>
		/// The window is opened first so the settings view is shown inside a visible window.
		/// </summary>
		private void OpenSettings()
		{
			OpenMainWindowAndBringIntoFocus();
			MainWindowViewModel.Instance.ShowSettings();
		}

		/// <summary>
		/// The update check goes to the app service over IPC with the release stream from the user
		/// settings.
		/// </summary>
		private void CheckForUpdates()
		{
			OpenMainWindowAndBringIntoFocus();
			IpcClients.Invoke<Engine.Win.ipc.SSApp.ISSAppService>(app =>
			{
				app.Wrapper().CheckForUpdates(Loadable<global::SharedDesktop.Settings>.Instance.ReleaseStream, true, false);
			});
		}

		private void OpenAbout()
		{
			OpenMainWindowAndBringIntoFocus();
			MainWindowViewModel.Instance.CurrentLightBox = new LightBoxInfo(new About(), true, true, false, null);
		}

		/// <summary>
		/// Marks closing, disposes the icon and closes the main window before the best-effort IPC
		/// calls, whose errors are ignored. Logs are flushed, and the process exits one second
		/// later from a background task. Unlike CloseApp, it does not signal ShowApp.
		/// </summary>
		public void ExitApp()
		{
			try
			{
				IsClosing = true;
				Dispose();
				Application.Current.MainWindow?.Close();
				try
				{
					IpcClients.Invoke<IAntivirusService>(av =>
						{
							av.Wrapper().AbortAnyScan();
						}, null, false, false);

					IpcClients.Invoke<global::Engine.Win.ipc.SSApp.ISSAppService>(p =>
					{
						p.Wrapper().FlushLogs();
					}, null, false, false);
				}
				catch
				{

				}

				Utilizr.Logging.LogC.Flush();

				AsyncHelper.BeginExecute(() => 
				{
					Thread.Sleep(1000);
					Environment.Exit(0);
				});
			}
			catch (Exception ex)
			{
				Log.Exception(_logCat, ex, Strings.CaughtExceptionOnLogging);
			}
		}

		/// <summary>
		/// Queries WMI on the local machine (".") for Win32_SystemDriver and writes indented JSON
		/// keyed by driver name, so a repeated name overwrites the earlier entry. If a property
		/// read throws, that driver keeps only the properties read before it.
		/// </summary>
		static void DumpInstalledDrivers()
		{
			var drivers = new Dictionary<string, Dictionary<string, dynamic>>();

			dynamic locator = COMObject.CreateObject(Strings.SWbemLocator);
			using (locator)
			{
				var connection = locator.ConnectServer(".", @"root\cimv2");
				var driversRes = connection.ExecQuery("select * from Win32_SystemDriver");
				foreach (var item in driversRes)
				{
					dynamic driver = new COMObject(item);

					var properties = new Dictionary<string, dynamic>();
					drivers[driver.Name] = properties;

					try
					{
						properties["name"] = driver.Name;
						properties["description"] = driver.Description;
						properties["startname"] = driver.StartName;
						properties["startmode"] = driver.StartMode;
						properties["state"] = driver.State;
						properties["pathname"] = driver.PathName;
					}
					catch (Exception ex)
					{
						Log.Exception(LoggingLevel.DEBUG, ex, Strings.CaughtExceptionOnLogging);
					}
				}
			}

			var json = JsonConvert.SerializeObject(drivers, Formatting.Indented);
			File.WriteAllText(System.IO.Path.Combine(AppInfo.LogDirectory, Strings.Drivers), json);
		}

		/// <summary>
		/// Only the two named event logs are written, each to its own file, as one JSON line per
		/// entry between marker lines; entries generated more than 14 days before DateTime.UtcNow
		/// are skipped.
		/// </summary>
		static void DumpEventLogs()
		{
			foreach (var eventLog in EventLog.GetEventLogs())
			{
				if (eventLog.Log != Strings.V && eventLog.Log != Strings.Windows_Defender)
				{
					continue;
				}
				using(var fs = File.Create(System.IO.Path.Combine(AppInfo.LogDirectory, Strings.Reg_Backup + eventLog.Log + Strings.DOT_txt)))
				using(var sw = new StreamWriter(fs, Encoding.UTF8))
				{
					sw.WriteLine(Strings.At_the_beginning__this_is_not_a_json_object_but_it_makes_importing_this_file_easer);
					foreach (EventLogEntry logEntry in eventLog.Entries)
					{
						if (logEntry.TimeGenerated < DateTime.UtcNow.AddDays(-14))
						{
							continue;
						}
						var entry = new EventEntry();
						entry.Source = logEntry.Source;
						entry.Timestamp = logEntry.TimeGenerated.ToUnixTimestamp(DateTimeKind.Utc);
						entry.Message = logEntry.Message;
						entry.Category = logEntry.Category;
						entry.CategoryNumber = logEntry.CategoryNumber;
						entry.EventID = logEntry.InstanceId;
						sw.WriteLine(JsonConvert.SerializeObject(entry));
					}

					sw.WriteLine(Strings.At_the_end__this_is_not_a_json_object_but_it_makes_importing_this_file_easer);
				}
			}
		}

		private void GenerateTroubleshootingData()
		{
			try
			{
				try
				{
					// The call is waited on with EndInvoke so the service's logs are flushed
					// before the local flush and the zip.
					var flush = IpcClients.Invoke<ISSAppService>(p =>
					{
						p.Wrapper().FlushLogs();
					}, null, true, false);

					IpcClients.EndInvoke(flush);
				}
				catch (Exception ex)
				{
					Log.Exception(Strings.GenerateTroubleshootingData, ex, Strings.FlushLogsFailed);
				}

				LogC.Flush();

				Log.Info(Strings.TroubleshootingCategory, Strings.Putting_together_troubleshooting_data_);
				Log.Info(Strings.GenerateTroubleshootingData, Strings.Version_is, Engine.Win.SSApp.VERSION_STRING);
				Log.Info(Strings.GenerateTroubleshootingData, Strings.Operating_system_version, Platform.OSVersion.ToString());
				Log.Info(Strings.GenerateTroubleshootingData, Strings.Language_is, Thread.CurrentThread.CurrentCulture.IetfLanguageTag);
				Log.Info(Strings.GenerateTroubleshootingData, Strings.Installed_NET_frameworks_are_0, string.Join(Strings._0,  Platform.DotNetFrameworksInstalled));
				Log.Info(Strings.GenerateTroubleshootingData, Strings.Running_NET_version_is, Environment.Version);
				Log.Info(Strings.GenerateTroubleshootingData, Strings.NET_Framework_Description_is, RuntimeInformation.FrameworkDescription);
				Log.Info(Strings.GenerateTroubleshootingData, Strings.HardwareID_is, UniqueID.GenerateUniqueHardwareID());
				
				Log.Info(Strings.GenerateTroubleshootingData, Strings.Installed_AVs, ConflictingAntivirusCheck.GetInstalledKnownAVs());

				// The zip goes to the desktop, named from the brand name and the current Unix
				// timestamp.
				var path = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				path = System.IO.Path.Combine(path, string.Format(Strings.r0_diagnostics_1_zip, Loadable<Config>.Instance.BrandName, DateTime.UtcNow.ToUnixTimestamp(DateTimeKind.Utc)));

				//copy install log to logs folder
				try
				{
					var installLog = PathHelper.Combine(AppInfo.AppDirectory, Strings.InstallOps, Strings.InstallLog);
					File.Copy(installLog, PathHelper.Combine(AppInfo.LogDirectory, Strings.InstallLog), true);
				}
				catch (Exception ex)
				{
					Log.Exception(ex, Strings.CaughtExceptionOnLogging);
				}

				
				try
				{
					File.Copy(PathHelper.Combine(AppInfo.AppDirectory, Engine.Win.InstallOptions.FileName), PathHelper.Combine(AppInfo.DataDirectory, Engine.Win.InstallOptions.FileName), true);
				}
				catch (Exception ex)
				{
					Log.Exception(ex, Strings.CaughtExceptionOnLogging);
				}

				//copy hosts file
				try
				{
					// The hosts folder depends on the OS version: a subfolder of the system root
					// on Vista and later, the system root itself before that.
					string hostFolder = Platform.IsVistaAndHigher ? Path.Combine(Environment.ExpandEnvironmentVariables(Strings.SystemRoot), Strings.System32_drivers__etc) : Environment.ExpandEnvironmentVariables(Strings.SystemRoot);
					foreach (var file in Directory.GetFiles(hostFolder, Strings.Hosts_dot))
					{
						File.Copy(file, Path.Combine(AppInfo.LogDirectory, Path.GetFileName(file)), true);
					}
				}
				catch (Exception ex)
				{
					Log.Exception(ex, Strings.CaughtExceptionOnLogging);
				}

				try
				{
					DumpInstalledDrivers();
				}
				catch (Exception ex)
				{
					Log.Exception(ex, Strings.CaughtExceptionOnLogging);
				}

				try
				{
					DumpEventLogs();
				}
				catch (Exception ex)
				{
					Log.Exception(ex, Strings.CaughtExceptionOnLogging);
				}

				// Each file is looked up under SavapiDirectory and added to the archive only if it
				// exists; a missing one is skipped without a log entry.
				var fileNames = new[] { Strings.reserve_slot_cfg, string.Format(Strings._0_install_options_json, System.IO.Path.DirectorySeparatorChar), string.Format(Strings._0_product___1__json, System.IO.Path.DirectorySeparatorChar) };
				var additionalItems = new List<AdditionalItem>();

				foreach (var fileName in fileNames)
				{
					try
					{
						var sdkFile = System.IO.Path.Combine(AviraSDK.SavapiDirectory, fileName);
						if (!System.IO.File.Exists(sdkFile))
						{
							continue;
						}

						additionalItems.Add(new AdditionalItem
						{
							Path = sdkFile,
							PathInArchive = Strings.ProgramData
						});
					}
					catch (Exception ex)
					{
						Log.Exception(_logCat, ex, Strings.CaughtExceptionOnLogging);
					}
				}

				AppInfo.ZipLogs(path, new AdditionalItem[0], additionalItems.ToArray());
				NotificationHelper.Instance.ShowGeneratedTroubleshootingData(System.IO.Path.GetFileName(path));
			}
			catch (Exception ex)
			{
				Log.Exception(_logCat, ex, Strings.CaughtExceptionOnLogging);
				NotificationHelper.Instance.FailedToGenerateTroubleshootingData();
			}
		}

		/// <summary>
		/// The success notification appears only when DecompressCurrentLogs returns true; false
		/// shows nothing, and an exception shows the failure notification.
		/// </summary>
		private void DecompressLogcFiles()
		{
			try
			{
				Log.Info(_logCat, Strings.TryingToDecompressCurrentLogs);
				var logDir = AppInfo.LogDirectory;
				if (AppInfo.DecompressCurrentLogs(logDir))
				{
					NotificationHelper.Instance.ShowDecompressedFiles(logDir);
				}
			}
			catch (Exception ex)
			{
				Log.Exception(_logCat, ex, Strings.CaughtExceptionOnLogging);
				NotificationHelper.Instance.FailedDecompressedFiles();
			}
		}

		/// <summary>
		/// An IKEv2 connection gets a disconnect started without waiting for it. IsClosing is set
		/// before ShowApp is signalled. Any error while closing is logged, and the finally block
		/// still ends the process.
		/// </summary>
		public void CloseApp()
		{
			try
			{
				IVPNController vpnController = AppState.VPNController;
				if (vpnController.CurrentConnectionType == ConnectionType.IKEv2)
				{
					vpnController.DisconnectAsync(null);
				}
			}
			catch (Exception ex)
			{
				Log.Exception(Strings.CloseAppCategory, ex, Strings.CaughtExceptionOnLogging);
			}
			try
			{
				// IsClosing is set before ShowApp wakes the waiting thread, so that thread does not
				// open the window again.
				IsClosing = true;
				Mutexes.ShowApp.Set();
				_taskbarIcon?.Dispose();
				Application.Current.MainWindow.Close();
			}
			catch (Exception ex)
			{
				Log.Exception(Strings.CloseAppCategory, ex, Strings.CaughtExceptionOnLogging);
			}
			finally
			{
				Environment.Exit(0);
			}
		}

		/// <summary>
		/// Safe to call more than once or before the icon exists: a null or already disposed icon
		/// is left alone.
		/// </summary>
		public void Dispose()
		{
			if (_taskbarIcon?.IsDisposed == false)
			{
				_taskbarIcon.Dispose();
			}
		}

		private void DoTheNews()
		{
		}

		/// <summary>
		/// One event log entry as written to the dump file, one JSON object per line; Timestamp
		/// holds the Unix time from ToUnixTimestamp.
		/// </summary>
		private struct EventEntry
		{
			public int Timestamp;
			public string Source;
			public string Message;
			public string Category;
			public short CategoryNumber;
			public long EventID;
		}
	}
}
