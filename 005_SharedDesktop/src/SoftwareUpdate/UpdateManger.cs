/*
 * Asks a version service for the build offered on a release stream and, when it is newer or a
 * repair is allowed, passes it to an injected IUpdateHandler to install, reporting each stage
 * through events. A thread-pool timer and direct callers both end up in CheckForUpdates, which
 * returns at once while another check is running. Subscribers can veto the check or the install
 * through the Allow events, and install progress from the handler is raised again as
 * UpdateStatusChanged.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading; // for the update poller
using Branding.Desktop;
using GetText;
using CyleRia.Api.Requests;
using Utilizr;
using Utilizr.Async;
using Utilizr.Logging;
using Utilizr.Rest;
using CyleRia.Api;
using Utilizr.Conversion;

namespace SharedDesktop.SoftwareUpdate
{
	public static class UpdateMangerEx
	{
		/// <summary>
		/// Maps each progress stage to its localized message. Only Restarting takes an argument,
		/// the brand display name, and it is supplied through a callback. Any stage not listed
		/// gives empty text.
		/// </summary>
		public static ITranslatable ToTranslatable(this UpdateProgressStatus status)
		{
			switch (status)
			{
				case UpdateProgressStatus.ConnectingToServer:
					return L._i(fo.gk.FE());
				case UpdateProgressStatus.DownloadUpdatePackage:
					return L._i(fo.gk.Fe());
				case UpdateProgressStatus.ExtractingUpdatePackage:
					return L._i(fo.gk.FF());
				case UpdateProgressStatus.DownloadSDKPackage:
					return L._i(fo.gk.Ff());
				case UpdateProgressStatus.ExtractingSDKPackage:
					return L._i(fo.gk.FG());
				case UpdateProgressStatus.ReplacingAppFiles:
					return L._i(fo.gk.Fg());
				case UpdateProgressStatus.ReplacingSdkFiles:
					return L._i(fo.gk.FH());
				case UpdateProgressStatus.RollingBack:
					return L._i(fo.gk.Fh());
				case UpdateProgressStatus.UpdatingRegistry:
					return L._i(fo.gk.FI());
				case UpdateProgressStatus.CleaningUp:
					return L._i(fo.gk.Fi());
				case UpdateProgressStatus.Restarting:
					return L._i(fo.gk.FJ(), () => L.args(Loadable<Config>.Instance.BrandDisplayName));
				default:
					return string.Empty.WrapAsTranslatable();
			}
		}
	}

	public class UpdateManager
	{
		public event AllowUpdateEventHandler AllowCheckForUpdate;
		public event UpdateEventHandler CheckingForUpdates;
		public event UpdateEventHandler UpdatesFound;
		public event UpdateEventHandler NoUpdateRequired;
		public event AllowUpdateEventHandler AllowUpdate;
		public event UpdateEventHandler ApplyingUpdate;
		public event UpdateStatusHandler UpdateStatusChanged;
		public event UpdateFailedHandler UpdateFailed;
		public event UpdateEventHandler UpdatedSuccessfully;
		public IUpdateHandler UpdateHandler { get; private set; }

		public UpdateManager(AppState appState, IUpdateHandler updateHandler) : this (updateHandler, appState.ApplicationVersion, true) { }

		public string LogCat { get; } = fo.gk.Fj();

		public const string RELEASE_LIVE = "live";
		public const string RELEASE_INTERNAL = "internal";
		public const string RELEASE_BETA = "beta";
		public const string RELEASE_PPI = "ppi";
		public const string RELEASE_DEV = "dev";
		private readonly Version _appVersion;
		/// <summary>
		/// Created by StartTimer with due time and period both set to _fetchTime, so the first
		/// check comes one full interval after the timer starts, not at once.
		/// </summary>
		private Timer _updatePoller;
		private bool _alreadyChecking = false;
		private int _fetchTime;

		private readonly object _lock = new object();

		public UpdateManager(IUpdateHandler updateHandler, Version appVersion, bool startUpdateTimer)
		{
			_appVersion = appVersion;
			UpdateHandler = updateHandler;

			UpdateHandler.UpdateStatusChanged += OnUpdateStatusChanged;
			if (startUpdateTimer)
			{
				StartTimer();
			}
		}

		public void StartTimer()
		{
			UpdateTimerInterval();

			// The callback runs on a thread-pool thread and reloads settings first so it uses the
			// release stream now saved on disk. A failed reload is logged, and the check still
			// runs with whatever Settings.Instance holds.
			_updatePoller = new Timer((o) =>
			{
				try
				{
					Settings.ReloadInstance();
				}
				catch (Exception ex)
				{
					Log.Exception(LogCat, ex, fo.gk.Dy());
				}
				CheckForUpdatesAsync(Settings.Instance.ReleaseStream, false);
			}, null, _fetchTime, _fetchTime);
		}

		/// <summary>
		/// Picks 5,400,000 ms (90 minutes), or 300,000 ms when the marker file exists, then retimes
		/// a running poller. When StartTimer calls this the first time the poller is still null, so
		/// only _fetchTime is set.
		/// </summary>
		public void UpdateTimerInterval()
		{
			_fetchTime = 5400000; // time in ms - every 1.5 hours will check server
			try
			{
				if (File.Exists(Files.SpeedupUpdaterBackgroundTimerPath))
				{
					_fetchTime = 5 * 60 * 1000;   // check every 5 minutes if this PC is in plaid update mode.
				}
				_updatePoller?.Change(_fetchTime, _fetchTime);
			}
			catch (Exception ex)
			{
				Log.Exception(LogCat, ex, fo.gk.FK());
			}
		}

		public IAsyncResult CheckForUpdatesAsync(string releaseStream, bool isUserAction, bool allowSameVersionForRepair = false)
		{
			return AsyncHelper.BeginExecute(() => CheckForUpdates(releaseStream, isUserAction, allowSameVersionForRepair));
		}

		public void CheckForUpdates(string releaseStream, bool isUserAction, bool allowSameVersionForRepair = false)
		{
			// Returns at once if a check is already running. A caller that gets past this test
			// waits on the lock until the running check ends.
			if (_alreadyChecking)
			{
				return;
			}

			lock (_lock)
			{
				if (_alreadyChecking)
				{
					return;
				}

				try
				{
					_alreadyChecking = true;
					CheckForUpdatesImpl(releaseStream, isUserAction, allowSameVersionForRepair);
				}
				finally
				{
					// Cleared in finally so that an exception from the check does not block every
					// later check.
					_alreadyChecking = false;
				}
			}
		}

		private void CheckForUpdatesImpl(string releaseStream, bool isUserAction, bool allowSameVersionForRepair = false)
		{
			Log.Info(LogCat, fo.gk.Fk());
			// CheckingForUpdates is raised before AllowCheckForUpdate is asked, so listeners also
			// see checks that are then refused.
			OnCheckingForUpdates(isUserAction);

			if (!OnAllowCheckForUpdate(isUserAction))
			{
				Log.Info(LogCat, string.Format(fo.gk.FL(), fo.gk.Fl(), fo.gk.FM(), isUserAction));
				return;
			}

			// A release stream that is not one of the five accepted names, null included, is
			// replaced by the first of them.
			if (new[] { fo.gk.Eb(), fo.gk.Fm(), fo.gk.FN(), fo.gk.Fn(), fo.gk.FO() }.Contains(releaseStream) == false)
			{
				Log.Info(LogCat, fo.gk.Fo(), releaseStream, fo.gk.Eb());
				releaseStream = fo.gk.Eb();
			}

			VersionItem versionItem;
			// When the override file exists, its whole text is used as the download URL and no
			// version request is made. Deleting the file makes the override apply to one check
			// only.
			if (File.Exists(Files.UpdateOverridePath))
			{
				Log.Info(LogCat, fo.gk.FP(), _appVersion);
				var urlToUpdate = File.ReadAllText(Files.UpdateOverridePath);
				versionItem = new VersionItem
				{
					url = urlToUpdate,
					version = fo.gk.Fp()
				};


				// A failed delete is retried after a one-second pause, up to three failures. After
				// the third failure the check goes on with the file left in place.
				var tryCount = 0;
				while (tryCount < 3)
				{
					try
					{
						File.Delete(Files.UpdateOverridePath);
					}
					catch (Exception ex)
					{
						tryCount++;
						Log.Exception(fo.gk.FQ(), ex, string.Format(fo.gk.Fq(), Files.UpdateOverridePath, tryCount));
						Sleeper.Sleep(1000);
						continue;
					}

					break;
				}
			}
			else
			{
				try
				{
					var requestGetVersion = new GetVersionRequest();
					var client = new APIClient(Loadable<Config>.Instance.ApiServiceUrl, _appVersion, false);
					// Result blocks this thread until the request completes. Any failure,
					// including in the lookup by stream, is logged and reported through
					// UpdateFailed with the exception message, and the check stops.
					versionItem = client.ExecuteRequest(requestGetVersion).Result.GetItemByReleaseStream(releaseStream);
				}
				catch (Exception ex)
				{
					Log.Exception(LogCat, ex, fo.gk.FR());
					var errorMsg = L._(fo.gk.Fr(), Environment.NewLine, ex.Message);
					OnUpdateFailed(errorMsg, isUserAction);
					return;
				}
			}


			Log.Info(LogCat, fo.gk.FS(), _appVersion, versionItem.version);

			var latestVersion = versionItem.version.ToVersion();
			var normalUpdateNeeded = latestVersion > _appVersion;
			var repairUpdateNeeded = allowSameVersionForRepair &&
				_appVersion.Major == latestVersion.Major &&
				_appVersion.Minor == latestVersion.Minor &&
				_appVersion.Build == latestVersion.Build;

			if (normalUpdateNeeded || repairUpdateNeeded)
			{
				if (normalUpdateNeeded)
				{
					Log.Info(LogCat, fo.gk.Fs());
				}

				if (repairUpdateNeeded)
				{
					Log.Info(LogCat, fo.gk.FT());
					// The repair time is saved before AllowUpdate is asked, so it is recorded even
					// when the install is then vetoed.
					Loadable<Updates>.Instance.LastRepairUpdateUtc = DateTime.UtcNow.ToUnixTimestamp();
					Loadable<Updates>.SaveInstance();
				}

				OnUpdatesFound(isUserAction);
				if (!OnAllowUpdate(isUserAction))
				{
					return;
				}

				OnApplyingUpdate(isUserAction);
				try
				{
					// Any exception from the handler becomes an UpdateFailed event, and
					// UpdatedSuccessfully is not raised.
					UpdateHandler.Update(versionItem, isUserAction);
				}
				catch (Exception ex)
				{
					Log.Exception(LogCat, ex, fo.gk.Dy());
					OnUpdateFailed(ex.Message, isUserAction);
					return;
				}

				OnUpdatedSuccessfully(isUserAction);
			}
			else
			{
				Log.Info(LogCat, fo.gk.Ft());
				OnNoUpdateRequired(isUserAction);
			}
		}

		protected virtual void OnNoUpdateRequired(bool isUserAction)
		{
			NoUpdateRequired?.Invoke(isUserAction);
		}

		protected virtual void OnUpdateFailed(string errorMessage, bool isUserAction)
		{
			// The event takes the user flag first and the message second, the reverse of this
			// method's parameters.
			UpdateFailed?.Invoke(isUserAction, errorMessage);
		}

		protected virtual void OnUpdatedSuccessfully(bool isUserAction)
		{
			UpdatedSuccessfully?.Invoke(isUserAction);
		}

		protected virtual void OnUpdatesFound(bool isUserAction)
		{
			UpdatesFound?.Invoke(isUserAction);
		}

		protected void OnCheckingForUpdates(bool isUserInitiated)
		{
			CheckingForUpdates?.Invoke(isUserInitiated);
		}


		protected virtual bool OnAllowUpdate(bool isUserInitiated)
		{
			// With no subscriber the action is allowed. With several subscribers, the multicast
			// delegate returns only the last handler's answer.
			return AllowUpdate == null || AllowUpdate(isUserInitiated);
		}

		protected virtual bool OnAllowCheckForUpdate(bool isUserInitiated)
		{
			return AllowCheckForUpdate == null || AllowCheckForUpdate(isUserInitiated);
		}

		protected virtual void OnUpdateStatusChanged(bool isUserInitiated, double progress, UpdateProgressStatus status)
		{
			UpdateStatusChanged?.Invoke(isUserInitiated, progress, status);
		}

		protected virtual void OnApplyingUpdate(bool isUserInitiated)
		{
			ApplyingUpdate?.Invoke(isUserInitiated);
		}
	}
}
