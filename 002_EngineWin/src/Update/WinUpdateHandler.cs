/*
 * Applies a downloaded application update on Windows. Update checks the manifest entry and marks
 * the update as started. It then downloads the zip package, extracts it into a "new" folder,
 * fetches a newer SDK if the extracted config asks for one, and stops services. Next it copies
 * files over the install directory, writes version values to the registry, deletes the working
 * directory and restarts the service. Before any file is overwritten, an UpdateTransaction is
 * added to the persisted Updates instance and saved. The old file is then moved to the "prev"
 * folder, so RollbackFailedUpdate, also run by Repair, can restore backups later.
 */
using AviraLib;
using Branding.Desktop;
using GetText;
using Ionic.Zip;
using Microsoft.Win32;
using SharedDesktop;
using SharedDesktop.SoftwareUpdate;
using CyleRia.Api.Requests;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Utilizr;
using Utilizr.Async;
using Utilizr.Conversion;
using Utilizr.FileSystem;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Network;
using Utilizr.Windows;

namespace Engine.Win.Update
{
	public class WinUpdateHandler : IUpdateHandler
	{
		/// <summary>
		/// Raised by OnUpdateStatusChanged with a progress fraction from 0 to 1 and the current
		/// stage; isUserInitiated is passed through unchanged.
		/// </summary>
		public event UpdateStatusHandler UpdateStatusChanged;

		private const string _logCat = "win-update-handler";

		/// <summary>
		/// Name of the per-version backup folder; ReplaceSdkFiles also ignores any SDK source
		/// directory with this name, so such a folder is not copied into the SDK directory.
		/// </summary>
		private const string _backupDirName = "prev";

		/// <summary>
		/// Runs Update through AsyncHelper.BeginExecute and hands the callback on; how results and
		/// exceptions reach the caller depends on AsyncHelper.
		/// </summary>
		public IAsyncResult BeginUpdate(VersionItem newVersion, bool isUserInitiated, AsyncCallback callback = null)
		{
			return AsyncHelper.BeginExecute(delegate
			{
				Update(newVersion, isUserInitiated);
			}, callback);
		}

		public void Update(VersionItem newVersion, bool isUserInitiated)
		{
			// Shared completion step for success and failure: sets the updating mutex again, then
			// reports to Updates.Finish.
			Action<bool> done = delegate(bool error)
			{
				ServiceMutex.AppUpdating.Set();
				Updates.Finish(error);
			};
			Log.Info(_logCat, "--START--");
			// These checks run before the try block, so a missing version or URL throws without
			// resetting the mutex and without calling done.
			if (StringEx.IsNullOrEmpty(newVersion.version))
			{
				throw new UpdateException(GetText.L._i("Missing version in current release manifest"));
			}
			if (StringEx.IsNullOrEmpty(newVersion.url))
			{
				throw new UpdateException(GetText.L._i("Missing download URL in current release manifest"));
			}
			try
			{
				ServiceMutex.AppUpdating.Reset();
				Updates.Start();
				// Dots become underscores for the folder name; for example, "2.1.5" gives
				// UpdatesDirectory\2_1_5, which holds update.zip, new and prev.
				string dirName = newVersion.version.Replace(".", "_");
				string updateDirectory = Path.Combine(AppInfo.UpdatesDirectory, dirName);
				string filepath = Path.Combine(updateDirectory, "update.zip");
				string extractionDir = PathHelper.Combine(updateDirectory, "new");
				string backupDir = Path.Combine(updateDirectory, _backupDirName);
				// The working directory is saved to the persisted Updates instance before any
				// files are changed.
				Loadable<Updates>.Instance.WorkingDirectory = updateDirectory;
				Loadable<Updates>.SaveInstance();
				// Only the extraction and backup folders are wiped; update.zip survives, so
				// DownloadUpdatePackage can reuse a nonempty package from an earlier attempt.
				RecreateDir(extractionDir);
				RecreateDir(backupDir);
				DownloadUpdatePackage(newVersion, filepath, isUserInitiated);
				ExtractUpdates(filepath, extractionDir, isUserInitiated);
				DownloadNewAviraSDK(extractionDir, isUserInitiated, out string sdkPath, out string sdkVersion);
				// Stopping the service, updating the licence file and pausing WSC are best effort:
				// failures are logged and the update goes on.
				try
				{
					Utilizr.Windows.ServiceUtil.StopWindowsService("MSI_Fastest_VPN_Windows", TimeSpan.FromSeconds(10));
				}
				catch (Exception ex)
				{
					Log.Exception(_logCat, ex);
				}
				try
				{
					AviraSDK.UpdateAviraLicenceFile(apc: true, readOnly: false);
					Engine.Win.wsc.WSCHelper.StopForUpdates();
				}
				catch (Exception ex)
				{
					Log.Exception(_logCat, ex);
				}
				// Files and directories are matched by name at every depth when copying the
				// package; the SDK directory is replaced separately by CheckReplaceSdkFiles.
				string[] ignoreFiles = new string[1] { Antivirus.AvgioDll };
				string[] ignoreDirs = new string[1] { AviraSDK.SavapiDirectoryName };
				ReplaceAppFiles(filepath, extractionDir, backupDir, ignoreFiles, ignoreDirs, sdkPath, sdkVersion, isUserInitiated);
				UpdateRegistryValues(newVersion.version, isUserInitiated);
				RemoveUpdateFiles(updateDirectory, isUserInitiated);
				// done runs before Relaunch because Relaunch schedules the process to exit.
				done(false);
				Relaunch(isUserInitiated);
			}
			catch (Exception)
			{
				// WSC work paused earlier is resumed before the error is reported and rethrown.
				Engine.Win.wsc.WSCHelper.ResumeForUpdates();
				done(true);
				throw;
			}
		}

		private void CreateDir(string dir)
		{
			if (!Directory.Exists(dir))
			{
				Log.Info(_logCat, "Creating directory " + dir + " if it does not exist");
				Directory.CreateDirectory(dir);
			}
		}

		/// <summary>
		/// Leaves dir empty; after a recursive delete it waits 500 ms before creating the directory
		/// again.
		/// </summary>
		private void RecreateDir(string dir)
		{
			Log.Info(_logCat, "Recreating directory " + dir);
			if (Directory.Exists(dir))
			{
				Directory.Delete(dir, recursive: true);
				Sleeper.Sleep(500);
			}
			Directory.CreateDirectory(dir);
		}

		private void DownloadUpdatePackage(VersionItem newVersion, string zipPath, bool isUserInitiated)
		{
			Log.Info(_logCat, "Downloading update package for " + newVersion.version);
			OnUpdateStatusChanged(isUserInitiated, 0.0, UpdateProgressStatus.DownloadStart);
			FileInfo fileInfo = new FileInfo(zipPath);
			// A nonempty file already on disk counts as downloaded; its contents are checked only
			// by the zip test in ExtractUpdates, which deletes it if it is not a zip.
			if (fileInfo.Exists && fileInfo.Length > 0)
			{
				return;
			}
			NetUtil.DownloadFile(newVersion.url, zipPath, delegate(double percent, long read, long size)
			{
				OnUpdateStatusChanged(isUserInitiated, percent, UpdateProgressStatus.Download);
			});
		}

		private void ExtractUpdates(string zipFile, string extractionDir, bool isUserInitiated)
		{
			Log.Info(_logCat, "Extracting update package");
			double safePercent;
			// Deleting a bad package makes the next attempt download it again instead of reusing
			// it.
			if (!ZipFile.IsZipFile(zipFile))
			{
				File.Delete(zipFile);
				throw new UpdateException(GetText.L._i("Corrupt update package. Please try again later"));
			}
			using (ZipFile zip = ZipFile.Read(zipFile))
			{
				// safePercent only grows, so an event with a lower ratio never moves progress
				// backwards; for example, 3 of 4 entries gives 0.75, and zero total entries gives
				// 0.
				safePercent = 0.0;
				zip.ExtractProgress += delegate(object sender, ExtractProgressEventArgs args)
				{
					double percent = ((args.EntriesTotal > 0) ? ((double)args.EntriesExtracted / args.EntriesTotal) : 0.0);
					safePercent = Math.Max(safePercent, percent);
					OnUpdateStatusChanged(isUserInitiated, safePercent, UpdateProgressStatus.UpdateExtraction);
				};
				zip.ExtractAll(extractionDir);
			}
		}

		/// <summary>
		/// Both outputs stay null whenever no SDK download happens, and CheckReplaceSdkFiles then
		/// does nothing.
		/// </summary>
		private void DownloadNewAviraSDK(string extractionDir, bool isUserInitiated, out string sdkPath, out string sdkVersion)
		{
			sdkPath = null;
			sdkVersion = null;
			// The AppConfig is loaded from the brand executable inside the extracted package, so
			// the new build decides which SDK version it needs.
			string configPath = Path.Combine(extractionDir, Loadable<Config>.Instance.BrandName + ".exe");
			if (!File.Exists(configPath))
			{
				Log.Warning(_logCat, "Config '" + configPath + "' does not exist. Will not join Avira Updater build.");
				return;
			}
			bool loadFailed;
			AppConfig appConfig = Loadable<AppConfig>.Load(new AppConfig(), out loadFailed, configPath);
			if (loadFailed)
			{
				Log.Warning(_logCat, "Could not set embedded [" + appConfig.EmbeddedResourceName + "] by parsing config file '" + configPath + "'");
				return;
			}
			string installedRelease = Loadable<Updates>.Instance.InstalledAvSDKRelease;
			// AppConfig compares the stored installed release with its own SDK version; if it says
			// no new version is needed, nothing is downloaded.
			if (!appConfig.IsNewVersionRequired(installedRelease))
			{
				Log.Info(_logCat, "No need to download new SDK version, currently installed version=[" + installedRelease + "] same as latest published version=[" + appConfig.SDKVersion);
				return;
			}
			Log.Info(_logCat, "Downloading SDK version " + appConfig.SDKVersion);
			AviraSDK.DownloadSDK(appConfig.SDKVersion, downloadOnly: true, out sdkPath, delegate(double percent, SDKDownloader.SDKStatus status)
			{
				// An extraction failure from the downloader becomes its own stage; every other
				// status is reported as SDK download progress.
				UpdateProgressStatus progressStatus = ((status == SDKDownloader.SDKStatus.ExtractionFailed) ? UpdateProgressStatus.SdkExtractionFailed : UpdateProgressStatus.SdkDownload);
				OnUpdateStatusChanged(isUserInitiated, percent, progressStatus);
			});
			// sdkVersion is set only after DownloadSDK returns without throwing.
			sdkVersion = appConfig.SDKVersion;
			Log.Info(_logCat, "SDK version " + appConfig.SDKVersion + " downloaded and extracted succesfully");
		}

		private void ReplaceAppFiles(string zipFile, string extractionDir, string backupDir, string[] ignoreFiles, string[] ignoreDirs, string sdkPath, string sdkVersion, bool isUserInitiated)
		{
			// This persisted list is the same one that ReplaceFileTransaction adds to and
			// RollbackFailedUpdate reads.
			List<UpdateTransaction> rollbackList = Loadable<Updates>.Instance.AppUpdateTransactions;
			try
			{
				Log.Info(_logCat, "--Replacing Files--");
				OnUpdateStatusChanged(isUserInitiated, 1.0, UpdateProgressStatus.AppFilesReplace);
				ReplaceFiles(extractionDir, AppInfo.AppDirectory, backupDir, rollbackList, ignoreFiles, ignoreDirs);
				CheckReplaceSdkFiles(sdkVersion, sdkPath, backupDir, rollbackList, isUserInitiated);
				// Test hooks driven by marker files: the first ends the process at once, skipping
				// the catch and rollback, so only the saved transactions remain; the second forces
				// the rollback path.
				if (File.Exists(Files.UpdaterSimulatePowerFailurePath))
				{
					Log.Info(_logCat, "Created " + Files.UpdaterSimulatePowerFailureFileName + " file to simulate power failure by crashing process (bypasses rollback handlers), exiting process now");
					Environment.Exit(-1);
				}
				if (File.Exists(Files.UpdaterTriggerFileReplaceRollbackPath))
				{
					throw new UpdateException("Trigger update.replace.rollback file present, rolling back update package".WrapAsTranslatable());
				}
			}
			catch (Exception ex)
			{
				// Any failure restores backups from the transaction list, deletes the folder
				// holding the zip, then rethrows to Update.
				Log.Exception(_logCat, ex, "Failed to replace app files before rollback");
				OnUpdateStatusChanged(isUserInitiated, 1.0, UpdateProgressStatus.AppFilesReplaceFailed);
				RollbackFailedUpdate(zipFile);
				throw;
			}
		}

		/// <summary>
		/// Runs only when both sdkPath and sdkVersion are set; SDK backups go into a "vpn_agent"
		/// subfolder of prev.
		/// </summary>
		private void CheckReplaceSdkFiles(string sdkVersion, string sdkPath, string backupDir, List<UpdateTransaction> rollbackList, bool isUserInitiated)
		{
			if (StringEx.IsNullOrEmpty(sdkPath) || StringEx.IsNullOrEmpty(sdkVersion))
			{
				return;
			}
			Log.Info(_logCat, "Found avira SDK version [" + Loadable<Updates>.Instance.InstalledAvSDKRelease + "] in path [" + sdkPath + "], upating SDK to version [" + sdkVersion + "]");
			string sdkBackupDir = Path.Combine(backupDir, "vpn_agent");
			ReplaceSdkFiles(sdkVersion, sdkPath, sdkBackupDir, isUserInitiated, rollbackList);
		}

		/// <summary>
		/// Replaces SDK files with no backups or transactions; on failure the stored installed
		/// release is cleared and saved, so it no longer names the version that failed.
		/// </summary>
		internal void ReplaceSDKIndependently(string sdkVersion, string sdkPath)
		{
			try
			{
				ReplaceSdkFiles(sdkVersion, sdkPath);
			}
			catch (Exception ex)
			{
				Log.Exception(_logCat, ex, "Could not replace SDK files");
				Loadable<Updates>.Instance.InstalledAvSDKRelease = null;
				Loadable<Updates>.SaveInstance();
			}
		}

		/// <summary>
		/// With no backup folder or list, ReplaceFiles just overwrites files. The installed release
		/// is saved only after the copy and the post-install steps succeed; a failed save is logged
		/// and rethrown.
		/// </summary>
		private void ReplaceSdkFiles(string sdkVersion, string sdkPath, string sdkBackupDir = null, bool isUserInitiated = false, List<UpdateTransaction> rollbackList = null)
		{
			Log.Info(_logCat, "Copying SDK files");
			if (StringEx.IsNotNullOrEmpty(sdkBackupDir))
			{
				RecreateDir(sdkBackupDir);
			}
			OnUpdateStatusChanged(isUserInitiated, 1.0, UpdateProgressStatus.SdkFilesReplace);
			string[] ignoreDirs = new string[1] { _backupDirName };
			CreateDir(AviraSDK.SavapiDirectory);
			ReplaceFiles(sdkPath, AviraSDK.SavapiDirectory, sdkBackupDir, rollbackList, null, ignoreDirs);
			AviraSDK.CopyPostInstallFiles();
			try
			{
				Loadable<Updates>.Instance.InstalledAvSDKRelease = sdkVersion;
				Loadable<Updates>.SaveInstance();
				Log.Info(_logCat, "Successfully stored new avira sdk version=[" + sdkVersion + "] in registry");
			}
			catch (Exception)
			{
				Log.Warning(_logCat, "Failed to save new avira sdk version=[" + sdkVersion + "] in registry");
				throw;
			}
		}

		/// <summary>
		/// Recursively copies sourceDir into destinationDir. A directory whose own name is in
		/// ignoreDirs is skipped with all its contents, the root included, while ignoreFiles is
		/// matched by file name at every level. Backed-up transactions are used only when both
		/// backupDir and rollbackList are present; backup subfolders are created alongside
		/// destination subfolders.
		/// </summary>
		private void ReplaceFiles(string sourceDir, string destinationDir, string backupDir, List<UpdateTransaction> rollbackList, string[] ignoreFiles = null, string[] ignoreDirs = null)
		{
			string dirName = Path.GetFileName(sourceDir);
			if (ignoreDirs != null && ignoreDirs.Any((string p) => p.Equals(dirName, StringComparison.OrdinalIgnoreCase)))
			{
				Log.Info(_logCat, "Ignoring dir " + dirName);
				return;
			}
			foreach (string sourcePath in Directory.GetFiles(sourceDir))
			{
				string fileName = Path.GetFileName(sourcePath);
				if (ignoreFiles != null && ignoreFiles.Any((string p) => p.Equals(fileName, StringComparison.OrdinalIgnoreCase)))
				{
					Log.Info(_logCat, "Ignoring path " + dirName);
					continue;
				}
				string destPath = Path.Combine(destinationDir, fileName);
				if (StringEx.IsNotNullOrEmpty(backupDir) && rollbackList != null)
				{
					string backupPath = Path.Combine(backupDir, fileName);
					ReplaceFileTransaction(sourcePath, destPath, backupPath, rollbackList);
				}
				else
				{
					ReplaceFile(sourcePath, destPath);
				}
			}
			foreach (string directory in Directory.GetDirectories(sourceDir))
			{
				string destinationSubDir = Path.Combine(destinationDir, Path.GetFileName(directory));
				string backup = null;
				if (StringEx.IsNotNullOrEmpty(backupDir))
				{
					backup = Path.Combine(backupDir, Path.GetFileName(directory));
					CreateDir(backup);
				}
				CreateDir(destinationSubDir);
				ReplaceFiles(directory, destinationSubDir, backup, rollbackList, ignoreFiles, ignoreDirs);
			}
		}

		private void ReplaceFileTransaction(string source, string destination, string backup, List<UpdateTransaction> rollbackList)
		{
			// The transaction is saved before the original is moved, so a crash after this point
			// still leaves a record; rollback skips entries whose backup file does not exist yet.
			rollbackList.Add(new UpdateTransaction(destination, backup));
			Loadable<Updates>.SaveInstance();
			TryMoveFile(destination, backup);
			ReplaceFile(source, destination);
		}

		private void ReplaceFile(string source, string destination)
		{
			Log.Info(_logCat, "Copying file from -> to " + destination);
			// File.Copy without overwrite throws if the target exists, so any existing file is
			// deleted first.
			if (File.Exists(destination))
			{
				Log.Info(_logCat, "Removing existing file " + destination);
				File.Delete(destination);
			}
			File.Copy(source, destination);
		}

		/// <summary>
		/// A missing source does nothing. If the move throws, the file is copied to the backup and
		/// the original is renamed aside, which frees its path for the new copy.
		/// </summary>
		private void TryMoveFile(string source, string dest)
		{
			try
			{
				if (File.Exists(source))
				{
					File.Move(source, dest);
				}
			}
			catch (Exception)
			{
				Log.Info(_logCat, "File locked and cannot be moved. Will be renamed to unblock subsequent file move operation " + source);
				File.Copy(source, dest);
				RenameLockedFile(source);
			}
		}

		private void RenameLockedFile(string file)
		{
			// Adds a UTC Unix-seconds suffix, so "app.dll" becomes "app.dll.delete.<seconds>".
			File.Move(file, $"{file}.delete.{DateTime.UtcNow.ToUnixTimestamp()}");
		}

		/// <summary>
		/// Copies each recorded backup over its original path, renaming any current file aside
		/// first. A failed entry is logged and the loop goes on. With no zipFile, as Repair calls
		/// it, no directory is deleted.
		/// </summary>
		public void RollbackFailedUpdate(string zipFile = null)
		{
			foreach (UpdateTransaction appUpdateTransaction in Loadable<Updates>.Instance.AppUpdateTransactions)
			{
				Log.Info(_logCat, "Restoring " + appUpdateTransaction.SourceFile);
				try
				{
					if (!File.Exists(appUpdateTransaction.BackupFile))
					{
						Log.Info(_logCat, "File '" + appUpdateTransaction.BackupFile + "' does not exist whilst restoring after failed update, ignoring");
					}
					else
					{
						if (File.Exists(appUpdateTransaction.SourceFile))
						{
							RenameLockedFile(appUpdateTransaction.SourceFile);
						}
						ReplaceFile(appUpdateTransaction.BackupFile, appUpdateTransaction.SourceFile);
					}
				}
				catch (Exception ex)
				{
					Log.Exception(_logCat, ex, "RollbackFailedUpdate");
				}
			}
			try
			{
				if (!string.IsNullOrEmpty(zipFile))
				{
					Log.Info(_logCat, "Deleting update directory");
					// The zip's parent folder is the whole per-version working directory.
					Directory.Delete(Path.GetDirectoryName(zipFile), recursive: true);
				}
			}
			catch (Exception ex)
			{
				Log.Exception(_logCat, ex, "RollbackFailedUpdate");
			}
		}

		/// <summary>
		/// Writes version values under Software\&lt;brand&gt;. A missing brand, an unparsable
		/// version or a key that cannot be opened is logged and skipped, and no exception reaches
		/// Update.
		/// </summary>
		private void UpdateRegistryValues(string version, bool isUserInitiated)
		{
			string brandName = Loadable<Config>.Instance.BrandName;
			if (StringEx.IsNullOrEmpty(brandName))
			{
				Log.Error(_logCat, "Cannot update registry values because brand is not loaded from config");
				return;
			}
			Version newVersion;
			try
			{
				// Version needs two to four numeric parts; for example, "2.1.5" yields major "2"
				// and minor "1".
				newVersion = new Version(version);
			}
			catch (Exception ex)
			{
				Log.Exception(_logCat, ex, "New version is not a valid Version string");
				return;
			}
			try
			{
				string registryKey = Path.Combine("Software", brandName);
				RegistryKey key = RegistryHelper.GetKeyFromPath(registryKey, writable: true, "winupdatehandler");
				if (key == null)
				{
					key = RegistryHelper.GetKeyFromPath(registryKey, writable: false, "winupdatehandler");
				}
				if (key == null)
				{
					Log.Error(_logCat, "Could not get/create registry key for [{0}]", registryKey);
					return;
				}
				OnUpdateStatusChanged(isUserInitiated, 1.0, UpdateProgressStatus.AppRegistryUpdate);
				string major = $"{newVersion.Major}";
				string minor = $"{newVersion.Minor}";
				(string Name, string Value, RegistryValueKind Type)[] registryValues = new (string Name, string Value, RegistryValueKind Type)[6]
				{
					("Version", brandName + "_" + version, RegistryValueKind.String),
					("Data", version, RegistryValueKind.String),
					("VersionMajor", major, RegistryValueKind.String),
					("VersionMinor", minor, RegistryValueKind.String),
					("VersionInfoMajor", major, RegistryValueKind.String),
					("VersionInfoMinor", minor, RegistryValueKind.String)
				};
				// Each value is set on its own, so one failure does not stop the others; "Version"
				// gets the brand, an underscore and the version.
				foreach (var tuple in registryValues)
				{
					try
					{
						key.SetValue(tuple.Name, tuple.Value, tuple.Type);
					}
					catch (Exception ex)
					{
						Log.Exception(_logCat, ex, "Failed to set registry value name=[{0}] value=[{1}]", tuple.Name, tuple.Value);
					}
				}
				key.Close();
			}
			catch (Exception ex)
			{
				Log.Exception(_logCat, ex);
			}
		}

		private void RemoveUpdateFiles(string workingDirectory, bool isUserInitiated)
		{
			RemoveUpdateFiles(workingDirectory);
		}

		/// <summary>
		/// Static so it can be called without a handler instance; delete failures are logged, not
		/// thrown.
		/// </summary>
		public static void RemoveUpdateFiles(string workingDirectory)
		{
			Log.Info(_logCat, "Removing update directory " + workingDirectory);
			try
			{
				Directory.Delete(workingDirectory, recursive: true);
			}
			catch (Exception ex)
			{
				Log.Exception(_logCat, ex, "Failed to delete update directory");
			}
		}

		/// <summary>
		/// Kills running copies of the brand executable, stops the service, and restarts it through
		/// cmd. A background task then exits this process with code 1 after 20 seconds. Each step
		/// logs its own errors.
		/// </summary>
		private void Relaunch(bool isUserInitiated)
		{
			Log.Info(_logCat, "Relaunching Application");
			OnUpdateStatusChanged(isUserInitiated, 1.0, UpdateProgressStatus.AppLaunch);
			try
			{
				foreach (WMIProcessInfo processInfo in ProcessHelper.GetRunningProcessesForFile(Path.Combine(AppInfo.AppDirectory, Loadable<Config>.Instance.BrandName + ".exe")))
				{
					try
					{
						processInfo.Process.Kill();
					}
					catch (Exception ex)
					{
						Log.Exception(_logCat, ex);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Exception(_logCat, ex);
			}
			try
			{
				Utilizr.Windows.ServiceUtil.StopWindowsService("MSI_Fastest_VPN_Windows", TimeSpan.FromSeconds(10));
			}
			catch (Exception ex)
			{
				Log.Exception(_logCat, ex);
			}
			try
			{
				string svc = ServiceUtil.ServiceName;
				// Because of "&&", net start runs only if net stop succeeds.
				Process.Start("cmd.exe", "/C net stop " + svc + "&& net start " + svc);
				AsyncHelper.BeginExecute(delegate
				{
					Thread.Sleep(20000);
					Log.Info(_logCat, "Exiting process");
					Environment.Exit(1);
				});
			}
			catch (Exception ex)
			{
				Log.Exception(_logCat, ex, "Relaunch - Error starting");
			}
		}

		/// <summary>
		/// Rolls back the recorded transactions without deleting any update directory. The finally
		/// block always calls Finish without an error flag and sets the mutex, even when the
		/// rollback throws.
		/// </summary>
		public static void Repair()
		{
			try
			{
				ServiceMutex.AppUpdating.Reset();
				new WinUpdateHandler().RollbackFailedUpdate();
			}
			catch (Exception ex)
			{
				Log.Exception(_logCat, ex);
				throw;
			}
			finally
			{
				Updates.Finish(error: false);
				ServiceMutex.AppUpdating.Set();
			}
		}

		/// <summary>
		/// Virtual so a subclass can change how status is raised; it does nothing when there are no
		/// subscribers.
		/// </summary>
		protected virtual void OnUpdateStatusChanged(bool isUserInitiated, double progress, UpdateProgressStatus status)
		{
			this.UpdateStatusChanged?.Invoke(isUserInitiated, progress, status);
		}
	}
}
