using System;
using System.IO;
using System.Threading;
using Branding.Desktop;
using Utilizr;
using Utilizr.FileSystem;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Windows;
using Engine.Win.ipc.VPN;
using Engine.Win.ipc.Antivirus;
using SCAPISharp;

namespace Engine.Win.wsc
{
	/// <summary>
	/// Security Center registration through the AMS protected service. Calls are ignored while
	/// locked for updates, and _amsInitialised is cleared whenever the service is found stopped.
	/// </summary>
	public class RS5PlusWSCHelper : IWSCHelper
	{
		private static string _amsDir = PathHelper.Combine(AppInfo.AppDirectory, SSDefaults.AMS_SUBDIRECTORY, SSDefaults.AMS_DIRECTORY);
		private static string _amsInstaller = PathHelper.Combine(AppInfo.AppDirectory, SSDefaults.AMS_SUBDIRECTORY, SSDefaults.AMS_INSTALLER);
		private static string _amsDriver = Path.Combine(_amsDir, SSDefaults.AMS_DRIVER);
		private static string _amsCommDll = PathHelper.Combine(AppInfo.AppDirectory, SSDefaults.AMS_SUBDIRECTORY, SSDefaults.AMS_COMM_DLL);
		private static string _amsDriverSource = PathHelper.Combine(
			_amsDir,
			Platform.Is64BitOS ? SSDefaults.AMS_DRIVER_DIR_64 : SSDefaults.AMS_DRIVER_DIR_32,
			SSDefaults.AMS_DRIVER_DIR_POSTFIX,
			SSDefaults.AMS_DRIVER
		);

		private Scapi _scapi;
		ServiceWatcher _serviceWatcher;

		private const string AMS_SERVICE_NAME = "AMSProtectedService";
		private const string LOGCAT = "AMSWSC";
		private bool _installed = false;
		private bool _lockedForUpdates = false;
		private bool _amsInitialised = false;
		private object LOCK = new Object();


		public RS5PlusWSCHelper()
		{
			_scapi = new Scapi();
			_scapi.AmsLogEvent += new EventHandler<AmsLogEventArgs>(LogCallback);

			// If the service is uninstalled due to AV update or whatever, make sure we reset
			// state to uninitialised so we can know to reinstall:
			_serviceWatcher = new ServiceWatcher(AMS_SERVICE_NAME);
			// Forces the next call to reinitialise after the service stops.
			_serviceWatcher.Stopped += (sender, args) =>
			{
				_amsInitialised = false;
			};
			_serviceWatcher.WatchAsync();
		}

		private void Initialise(bool autoStartService = false)
		{
            if (_lockedForUpdates)
            {
				Log.Info("Ignoring WSC update while files open");
				return;
            }

			// Rechecked under the lock so concurrent callers initialise once.
			lock (LOCK)
			{
				if (_amsInitialised)
					return;
				try
				{
					// If we're setting the status during a service restart, we don't want to autostart it:
					if (autoStartService)
						StartAmsService();
					// Initialisation is marked done only after this call succeeds; any failure
					// leaves it false for a retry.
					_scapi.AmsWscInit(_amsCommDll, AviraSDK.LicenceKeyPath, AviraSDK.ProductId);
					_amsInitialised = true;

					// If we were already installed, register remediation at start time:
					if (_installed)
					{
						RegisterRemediation();
					}
				}
				catch (Exception e)
				{
					_amsInitialised = false;
					Log.Exception(LOGCAT, e);
				}
			}
		}

		public static void LogCallback(object sender, AmsLogEventArgs args)
		{
			Log.Info(LOGCAT, args.Message);
		}

		/// <summary>
		/// Throws InvalidOperationException when initialisation cannot be reached, so callers never
		/// talk to an uninitialised interface.
		/// </summary>
		private void AssertInitialised(bool autoStartService = false)
		{
			if (_amsInitialised)
			{
				// This also has a hook on the watcher, but this extra call is required because
				// this is what can trigger a service start in some circumstances. Basically the hook is
				// a failsafe, but it's not good enough alone!
				if (!Utilizr.Windows.ServiceUtil.IsRunning(AMS_SERVICE_NAME))
				{
					_amsInitialised = false;
				}
			}
			if (!_amsInitialised)
			{
				Initialise(autoStartService);
			}
			if (!_amsInitialised)
			{
				Log.Warning(LOGCAT, "AMS Windows Comm Interface failed to initialise");
				throw new InvalidOperationException("AMS Windows Comm Interface failed to initialise");
			}
		}

		/// <summary>
		/// Installs the driver and service if absent, starts the service, registers remediation and
		/// sets the initial status.
		/// </summary>
		public void Install(WscHelperState initialState = WscHelperState.Off)
		{
            if (_lockedForUpdates)
            {
				Log.Info("Ignoring WSC update while files open");
				return;
            }

			// This needs to happen no matter what since updates install directly to the directory:
			WriteSecProdInfFile();

			lock (LOCK)
			{
				Log.Info(LOGCAT, "Install request");
				AssertInitialised(autoStartService: false);

				// Copy over driver file first on initial installation:
				if (!File.Exists(_amsDriver))
				{
					File.Copy(_amsDriverSource, _amsDriver);
				}

				if (!Utilizr.Windows.ServiceUtil.IsInstalled(AMS_SERVICE_NAME))
				{
					Log.Info(LOGCAT, "Running AMS installer");

					// Refuses to install while a reboot is pending, so the service is not
					// installed on top of a half-finished driver setup.
					if (RebootUtil.RebootLockExists())
						throw new DriverRebootRequiredException("Reboot is required to complete installation");

					// Run PS Script install, it installs the service:
					var installResult = Shell.Exec(_amsInstaller, "-Install");
					Log.Info(LOGCAT, installResult.Output + installResult.ErrorOutput);
					if (installResult.ExitCode != 0)
					{
						Log.Error(LOGCAT, "AMS install error! Result not 0");
						throw new Exception(installResult.Output + "|" + installResult.ErrorOutput);
					}
				}
				Log.Info(LOGCAT, "Service should now be running");
				// The installer may leave the service stopped, so it is started before remediation
				// is registered.
				StartAmsService();
				AssertInitialised();
				// Now that we're guaranteed that the service is running, we can register remediation path, and
				// times out if not initialised:
				RegisterRemediation();
				// Set before the status calls so a status failure does not send SetProductState
				// back into Install.
				_installed = true;

				try
				{
					_scapi.AmsWscUpdateStatus(initialState, assumeUpToDate: true);
					_scapi.AmsWscUpdateSubStatus(
						WSC_SECURITY_PRODUCT_SUBSTATUS.WSC_SECURITY_PRODUCT_SUBSTATUS_NO_ACTION,
						WSC_SECURITY_PRODUCT_SUBSTATUS.WSC_SECURITY_PRODUCT_SUBSTATUS_NO_ACTION,
						WSC_SECURITY_PRODUCT_SUBSTATUS.WSC_SECURITY_PRODUCT_SUBSTATUS_NO_ACTION
					);
				}
				catch (Exception e)
				{
					Log.Exception(LOGCAT, e);
				}
			}
		}

		// Register remediation path to the AMS service, this allows the service to
		//   - call this exe when the threat needs cleaning / requires user action
		//   - have the installer found which prioritises our AV below others
		private void RegisterRemediation()
		{
			var path = Path.Combine(AppInfo.AppDirectory, $"{Loadable<Config>.Instance.BrandName}Installer.exe");
			Log.Info(LOGCAT, $"Registering remediation {path} as {Loadable<Config>.Instance.BrandDisplayName}");
			_scapi.AmsWscRegisterRemediation(path, Loadable<Config>.Instance.BrandDisplayName, _amsDir);
		}

		/// <summary>
		/// A fresh service process needs a new AmsWscInit, hence clearing the flag when the service
		/// has to be started.
		/// </summary>
		private void StartAmsService()
		{
            if (_lockedForUpdates)
            {
				Log.Info("Attempting to start service whilst locked for updates");
				return;
            }

			if (!Utilizr.Windows.ServiceUtil.IsRunning(AMS_SERVICE_NAME))
			{
				// reset initialised state since it'll need to be reinitialised from new process start:
				_amsInitialised = false;

				Log.Info(LOGCAT, "Service not running, starting it now");
				Utilizr.Windows.ServiceUtil.StartWindowsService(AMS_SERVICE_NAME);
				Log.Info(LOGCAT, "Started");
			}
		}

		private void WriteSecProdInfFile()
		{
			try
			{
				// Status file read from the AMS directory; the version comes from SSApp.
				var info = $"Version={SSApp.VERSION_STRING}\r\nOnAccessFlags=1\r\nProductState=266256\r\nVersionMajor=3\r\nVersionMinor=0\r\nWscRegistered=0";
				File.WriteAllText(Path.Combine(_amsDir, "SecProducts.txt"), info);
			}
			catch (Exception e)
			{
				Log.Exception(LOGCAT, e);
			}
		}

		/// <summary>
		/// Order matters: clear status, unregister, prepare, shut the service down, then remove it
		/// with the installer.
		/// </summary>
		public void Uninstall()
		{
            if (_lockedForUpdates)
            {
				Log.Info("Skipping WSC uninstall while locked for updates");
				return;
            }

			// Ensure initialised state so we can check if we've got a registration to clear:
			Log.Info(LOGCAT, "Uninstalling...");
			AssertInitialised();

			Log.Info(LOGCAT, "Clearing remediation status");
			try
			{
				_scapi.AmsWscUpdateStatus(SCAPI_PRODUCT_STATE.SCAPI_PRODUCT_STATE_OFF, assumeUpToDate: true);
			}
			catch (Exception)
			{
			}

			Log.Info(LOGCAT, "Unregistering remediation path");
			_scapi.AmsWscUnregisterRemediation();
			Log.Info(LOGCAT, "Preparing uninstall");
			_scapi.AmsWscPrepareUninstall();
			Log.Info(LOGCAT, "Stopping protected service");
			// Ensure we stop the protected service, this also ensures the service process ends:
			_scapi.AmsWscShutdownProtectedService();
			Log.Info(LOGCAT, "Running AMS installer");
			// Run PS Script uninstall, it removes the service:
			var installResult = Shell.Exec(_amsInstaller, "-Uninstall");
			if (installResult.ExitCode != 0)
			{
				throw new Exception(installResult.Output + "|" + installResult.ErrorOutput);
			}
			Log.Info(LOGCAT, "Done");
		}

		// How the AV applies status to the OS
		public void SetProductState(WscHelperState state, bool upToDate)
		{
            if (_lockedForUpdates)
            {
				Log.Info("Skipping WSC status update while locked for updates");
				return;
            }

			// Turning off an unregistered provider is skipped.
			if (state == WscHelperState.Off && !_scapi.IsProviderRegistered(Loadable<Config>.Instance.BrandDisplayName))
			{
				return;
			}
			// Until installed, a status change installs with that state instead of updating.
			if (!_installed)
			{
				Install(state);
				return;
			}
			Log.Info(LOGCAT, "Updating WSC status {0} {1}", state, upToDate);
			// Report to wsc interface if initialised, if not - worry about it later, throw
			AssertInitialised(autoStartService: true);

			if (state == WscHelperState.Expired)
			{
				// Expired first reports Off, then after a short pause reports the expired state.
				_scapi.AmsWscUpdateStatus(SCAPI_PRODUCT_STATE.SCAPI_PRODUCT_STATE_OFF, upToDate);
			}
			System.Threading.Thread.Sleep(100);
			_scapi.AmsWscUpdateStatus(state, upToDate);
			_scapi.AmsWscUpdateSubStatus(WSC_SECURITY_PRODUCT_SUBSTATUS.WSC_SECURITY_PRODUCT_SUBSTATUS_NO_ACTION, WSC_SECURITY_PRODUCT_SUBSTATUS.WSC_SECURITY_PRODUCT_SUBSTATUS_NO_ACTION, WSC_SECURITY_PRODUCT_SUBSTATUS.WSC_SECURITY_PRODUCT_SUBSTATUS_NO_ACTION);
		}

		/// <summary>
		/// The lock flag is set before shutdown so other calls stop acting while update files are
		/// open.
		/// </summary>
		public void SuspendForUpdates()
		{
			_lockedForUpdates = true;

			if (!Utilizr.Windows.ServiceUtil.IsRunning(AMS_SERVICE_NAME))
			{
				return;
			}

			// Ensure we stop the protected service, this also ensures the service process ends:
			_scapi.AmsWscShutdownProtectedService();
		}

		public void ResumeFromUpdates()
		{
			_lockedForUpdates = false;
		}
	}

}
