/*
 * Manages the local antivirus engine SDK. It checks whether the SDK is installed and current,
 * wipes it, downloads and installs it, keeps its licence key file and definition files up to date,
 * and initialises it. Some work runs in this process (DownloadSDK, UpdateAviraDefinitions,
 * FetchVdfFilesThreadSafe). Other work is handed over IPC to the antivirus service by the
 * WithGUIProcess methods, which subscribe to service callback events and unsubscribe on the first
 * error or completion. The SDK directory under the app directory is shared state: IsSDKInstalled
 * and HasVdfFiles read it, WipeSDK removes it, and downloads extract into it or into an updates
 * folder. InstallingSDK is reset while DownloadSDK runs and set afterwards, and licence and
 * definition refreshes each take their own lock.
 */
using System;
using System.IO;
using System.Timers;
using System.Threading;
using System.Runtime.CompilerServices;
using Utilizr;
using Utilizr.FileSystem;
using Utilizr.Info;
using Utilizr.Network;
using Utilizr.Logging;
using Utilizr.Windows;
using Utilizr.Conversion;
using Utilizr.Threading;
using Utilizr.Async;
using Utilizr.IPC;
using SharedDesktop;
using Branding.Desktop;
using AviraLib;
using GetText;
using Engine.Win.ipc;
using Engine.Win.ipc.Antivirus;
using Engine.Win.Update;
using CyleRia.Api;
using Avira.SavapiNET;
using System.Windows.Threading;
using CyleRia.Api.Requests;
using CyleRia.Api.Responses;
using CyleRia.User;
using Utilizr.Analytics;
using static GetText.L;

namespace Engine.Win
{
    public static class AviraSDK
    {
        #region Consts

        /// <summary>
        /// Definitions archive address. _FetchVdfFiles uses it both to probe the remote size and to
        /// download the archive.
        /// </summary>
        private static readonly string DEFINITION_URI = "https://definition.protected.net/windows/avira_update/antivir.vdf?category=prodcut&k=cfg8p81pfv";
        /// <summary>
        /// The three parts form VERSION_STRING, e.g. "8.0.0". IsSDKUpdateRequired compares only the
        /// major part against the installed release.
        /// </summary>
        private const int VERSION_MAJOR = 8;
        private const int VERSION_MINOR = 0;
        private const int VERSION_BUILD = 0;
        public static string VERSION_STRING => $"{VERSION_MAJOR}.{VERSION_MINOR}.{VERSION_BUILD}";
        /// <summary>
        /// Set by UpdateAviraLicenceFile from the ProductId of whichever key it selected, cast to
        /// uint.
        /// </summary>
        public static uint ProductId { get; private set; }

        const string SDK_BASE_URL_CDN_UNBRANDED = "https://install.cdnhost.example";
        const string VDF_BASE_URL_CDN_UNBRANDED = "https://definition.cdnhost.example";

        /// <summary>
        /// The URL templates below are built from this base at compile time, since all of these are
        /// const strings.
        /// </summary>
        const string SDK_BASE_URL = SDK_BASE_URL_CDN_UNBRANDED;
        const string VDF_BASE_URL = VDF_BASE_URL_CDN_UNBRANDED;

        /// <summary>
        /// {0} is filled with the version by GetSDKDownloadUrlByType; version "8.0.0" gives
        /// .../windows/avirasdk/8.0.0/avira32redist.zip.
        /// </summary>
        const string SDK_URL_32_ZIP = SDK_BASE_URL + "/windows/avirasdk/{0}/avira32redist.zip";
        const string SDK_URL_64_ZIP = SDK_BASE_URL + "/windows/avirasdk/{0}/avira64redist.zip";
        const string SDK_URL_32_7Z = SDK_BASE_URL + "/windows/avirasdk/{0}/avira32redist.7z";
        const string SDK_URL_64_7Z = SDK_BASE_URL + "/windows/avirasdk/{0}/avira64redist.7z";

        /// <summary>
        /// Relative name; SavapiDirectory joins it onto the application directory each time it is
        /// read.
        /// </summary>
        public static string SavapiDirectoryName { get; } = @"AntivirusService/sdk";
        public static string SavapiDirectory => PathHelper.Combine(AppInfo.AppDirectory, SavapiDirectoryName);
        /// <summary>
        /// Computed once at type initialisation. UpdateAviraLicenceFile builds the same path itself
        /// with PathHelper.Combine when it writes the key.
        /// </summary>
        public static string LicenceKeyPath { get; } = Path.Combine(SavapiDirectory, "licence.key");

        static string LogCat => "AviraSDK";

        public static InitialiseSDKEvent OnInitialiseSDK;
        #endregion

        /// <summary>
        /// Starts signalled if the SDK directory already holds files when the type initialises.
        /// DownloadSDK resets it for the duration of a download and sets it again in a finally
        /// block, so waiters are released on success or failure.
        /// </summary>
        internal static ManualResetEvent InstallingSDK { get; } = new ManualResetEvent(IsSDKInstalled);

        #region SDK Download
        /// <summary>
        /// Set to true only on the non-paid path of InitialiseSDKWithGUIProcess, before definitions
        /// are updated; the paid path returns without touching it.
        /// </summary>
        public static bool IsInitialised { get; private set; }

        public static bool IsSDKInstalled
        {
            get
            {
                // A missing directory counts as not installed. Only top-level files are counted,
                // so a directory holding just subdirectories also reads as not installed.
                if (!Directory.Exists(SavapiDirectory))
                    return false;
                return Directory.GetFiles(SavapiDirectory).Length > 0;
            }
        }

        public static bool IsSDKUpdateRequired
        {
            get
            {
                Log.Info(LogCat, $"IsSDKInstalled: {IsSDKInstalled}, AvSDKRelease: {Loadable<Updates>.Instance.InstalledAvSDKRelease}");
                // True only when installed and either no release is recorded or the major versions
                // differ. With VERSION_STRING "8.0.0", installed "7.3.1" gives 8 vs 7, so an
                // update is needed; "8.2.0" gives 8 vs 8, so it is not. A malformed recorded
                // release makes new Version throw.
                return IsSDKInstalled && (Loadable<Updates>.Instance.InstalledAvSDKRelease == null || new Version(VERSION_STRING).Major != new Version(Loadable<Updates>.Instance.InstalledAvSDKRelease).Major);
            }
        }

        /// <summary>
        /// Forces a full reinstall: stop the security-center helper, wipe the SDK, download and
        /// install again with infinite retries and a definitions update, resume the helper, then
        /// rewrite the anti-phishing licence file. A failure to stop the helper is only logged.
        /// </summary>
        public static void RefetchEngine()
        {
            Log.Info(LogCat, "Re-fetching av engine...");
            try {
                wsc.WSCHelper.StopForUpdates();
            } catch (Exception ex) {
                Console.WriteLine(ex);
                Log.Exception(LogCat, ex, "Unknown error");
            }
            WipeSDK();
            string _;
            // An empty delegate is passed instead of null because DownloadAndInstallSDKImpl calls
            // progressDelegate.Invoke without a null check once a download is needed. The trailing
            // trues request a definitions update and infinite download retries.
            DownloadAndInstallSDKImpl(VERSION_STRING, false, out _, delegate { }, true, true);
            wsc.WSCHelper.ResumeForUpdates();
            UpdateAviraLicenceFile(true);
        }

        /// <summary>
        /// Tears down the installed SDK in stages: stop scanning, refresh the licence, stop the
        /// helper, uninitialise the engine, remove the on-access driver, then delete the directory.
        /// Each stage has its own try so one failure does not block the rest. Only the directory
        /// removal can throw to the caller.
        /// </summary>
        internal static void WipeSDK()
        {
            // Renames files instead of deleting them, appending the current Unix seconds, e.g.
            // a.dll becomes a.dll.<seconds>.old. Definition files (.vdf, .vdf.7z) are left in
            // place. It recurses into subdirectories, and a file that cannot be moved is logged
            // and skipped.
            void WipeLocked(string directory)
            {
                foreach (var fn in Directory.GetFiles(directory))
                {
                    if (fn.EndsWith(".vdf") || fn.EndsWith(".vdf.7z"))
                        continue;
                    var newPath = string.Format("{0}.{1}.old", fn, DateTime.UtcNow.ToUnixTimestamp());
                    Log.Info("moving '" + fn + "' to '" + newPath + "'");
                    try
                    {
                        File.Move(fn, newPath);
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex, "DeleteLocked: " + fn);
                    }
                }
                foreach (var dir in Directory.GetDirectories(directory))
                    WipeLocked(dir);
            }

            try
            {
                // Both service calls run before any SDK file is moved or deleted; if the service
                // cannot be reached, the failure is logged and the wipe continues.
                SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.Instance.Wrapper().PauseRealtimeScanner(false);
                SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.Instance.Wrapper().AbortAnyScan();
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "Unknown error");
            }

            try
            {
                UpdateAviraLicenceFile(true);
                wsc.WSCHelper.StopForUpdates();
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, "Unknown error");
            }

            try
            {
                Avira.SavapiNET.Savapi.Uninitialize();
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, "Unknown error");
            }

            try
            {
                // After uninstalling, a reboot lock file is created and the persisted DriverState
                // is reloaded first, so only OnAccessDriverInstalled changes before it is saved
                // back.
                if (DriverInstaller.IsDriverServiceInstalled())
                {
                    Log.Info(LogCat, "Wiping driver");
                    DriverInstaller.UninstallOADriver(out bool _);
                    RebootUtil.CreateRebootLockFile();
                    Loadable<DriverState>.ReloadInstance();
                    Loadable<DriverState>.Instance.OnAccessDriverInstalled = false;
                    Loadable<DriverState>.SaveInstance();
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "Unknown error");
            }

            try
            {
                // Recursive delete first. If that throws, every file is renamed aside and the
                // directory itself is renamed with a timestamp suffix, so the SDK path is free for
                // a fresh install. A failure while renaming files is rethrown; a failure renaming
                // the directory is only logged.
                Directory.Delete(SavapiDirectory, true);
            }
            catch (Exception)
            {
                Log.Info(LogCat, "SDK folder locked... deleting individual files");
                try
                {
                    WipeLocked(SavapiDirectory);
                    Log.Info(LogCat, "all files deleted");
                }
                catch (Exception)
                {
                    Log.Info(LogCat, "Failed to delete individual files");
                    throw;
                }
                try
                {
                    Directory.Move(SavapiDirectory, string.Format("{0}.{1}.old", SavapiDirectory, DateTime.UtcNow.ToUnixTimestamp()));
                }
                catch (Exception ex)
                {
                    Log.Exception(ex, "Unknown error");
                }
            }
        }

        /// <summary>
        /// Maps the archive type to its URL template with the version filled in; an enum value
        /// outside the four listed returns null.
        /// </summary>
        public static string GetSDKDownloadUrlByType(ZipType zipType, string version)
        {
            switch (zipType)
            {
                case ZipType.ZIP32:
                    return string.Format(SDK_URL_32_ZIP, version);
                case ZipType.ZIP64:
                    return string.Format(SDK_URL_64_ZIP, version);
                case ZipType.SevenZ32:
                    return string.Format(SDK_URL_32_7Z, version);
                case ZipType.SevenZ64:
                    return string.Format(SDK_URL_64_7Z, version);
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetSDKDownloadUrlForPlatform(string version)
        {
            return GetSDKDownloadUrlByType(ZipType.ZIP32, version);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetSDKDownloadUrlForPlatform()
        {
            return GetSDKDownloadUrlForPlatform(VERSION_STRING);
        }


        /// <summary>
        /// Asks the antivirus service over IPC to download the SDK and relays its events to the
        /// caller's delegates. Completion and errors reach the caller at most once, through
        /// unregister. Errors can come from the service's error event, from a service disconnect
        /// when serviceDisconnectedIsError is true, or from a failed IPC call. Progress is
        /// forwarded until the handlers are removed.
        /// </summary>
        public static IAsyncResult BeginDownloadSDKWithGUIProcess(bool downloadOnly, SDKDownloader.DownloadProgress progressDelegate = null, 
            SDKDownloader.DownloadError downloadErrorDelegate = null, SDKDownloader.DownloadCompleted completedDelegate = null, bool performDefinitionUpdate = false, bool serviceDisconnectedIsError = true)
        {
            Func<bool> unregister = null;
            // 1 while the handlers are attached. Interlocked.Exchange in unregister lets only the
            // first caller detach them and get true, even if events race on different threads.
            int subscribed = 1;

            void _progressDelegate(object sender, SDKDownloadEventArgs args) => progressDelegate?.Invoke(args.Progress, args.Status);
            // The handlers unsubscribe when the download completes or fails, or when the IPC call
            // itself fails in the end callback; only the first of these reaches the caller.
            void _downloadErrorDelegate(object sender, SDKDownloadEventArgs args)
            {
                if (unregister())
                    downloadErrorDelegate?.Invoke(args.Error);
            }
            void _completedDelegate(object sender, SDKDownloadEventArgs args)
            {
                if (unregister())
                    completedDelegate?.Invoke();
            }

            void _disconnectedDelegate(object sender, EventArgs e)
            {
                // When disconnects are not treated as errors, the handlers stay attached and wait
                // for a later completion or error event.
                if (!serviceDisconnectedIsError)
                    return;

                Exception ex = new Exception(@_("The antivirus service is not running. Make sure the antivirus service is started and running."));
                _downloadErrorDelegate(null, new SDKDownloadEventArgs { Error = ex });
            }

            unregister = () =>
            {
                if (Interlocked.Exchange(ref subscribed, 0) == 0)
                    return false;
                AntivirusServiceCallbacks.Instance.SDKDownloadProgress -= _progressDelegate;
                AntivirusServiceCallbacks.Instance.SDKDownloadError -= _downloadErrorDelegate;
                AntivirusServiceCallbacks.Instance.SDKDownloadComplete -= _completedDelegate;
                AntivirusServiceCallbacks.Instance.Disconnected -= _disconnectedDelegate;
                return true;
            };

            AntivirusServiceCallbacks.Instance.SDKDownloadProgress += _progressDelegate;
            AntivirusServiceCallbacks.Instance.SDKDownloadError += _downloadErrorDelegate;
            AntivirusServiceCallbacks.Instance.SDKDownloadComplete += _completedDelegate;
            AntivirusServiceCallbacks.Instance.Disconnected += _disconnectedDelegate;

            Log.Info(LogCat, "Sending download antivirus request ... ");
            return IpcClients.Invoke((IAntivirusService av) =>
            {
                // IsSDKUpdateRequired is read inside the IPC lambda, so it reflects disk state
                // when the call runs rather than when it was queued.
                var isSdkUpdateRequired = IsSDKUpdateRequired;
                Log.Info(LogCat, $"IsSDKUpdateRequired: {IsSDKUpdateRequired}");
                av.Wrapper().DownloadAviraSDK(downloadOnly, performDefinitionUpdate, isSdkUpdateRequired);
            }, ar =>
            {
                try
                {
                    // EndInvoke rethrows a failure of the IPC call itself. That failure goes
                    // through the same once-only error path, so it is dropped if the service
                    // already reported an outcome.
                    IpcClients.EndInvoke(ar);
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex);
                    _downloadErrorDelegate(null, new SDKDownloadEventArgs { Error = ex });
                }
            }, true, false);
        }

        /// <summary>
        /// Non UI blocking call to download SDK
        /// </summary>
        internal static IAsyncResult BeginDownloadSDK(bool downloadOnly, SDKDownloader.DownloadProgress progressDelegate,
            SDKDownloader.DownloadError downloadErrorDelegate, SDKDownloader.DownloadCompleted completeDelegate, bool performDefinitionUpdate = false)
        {
            // Same as the overload below with the version fixed to VERSION_STRING.
            return BeginDownloadSDK(VERSION_STRING, downloadOnly, progressDelegate, downloadErrorDelegate, completeDelegate, performDefinitionUpdate);
        }

        /// <summary>
        /// Non UI blocking call to download SDK
        /// </summary>
        internal static IAsyncResult BeginDownloadSDK(string version, bool downloadOnly, SDKDownloader.DownloadProgress progressDelegate,
            SDKDownloader.DownloadError downloadErrorDelegate, SDKDownloader.DownloadCompleted completeDelegate, bool performDefinitionUpdate = false)
        {
            // DownloadSDK runs through AsyncHelper. A failure after its retries goes to
            // downloadErrorDelegate, while an exception thrown by completeDelegate is only logged
            // and never reaches downloadErrorDelegate. The extract location is discarded.
            return AsyncHelper.BeginExecute(() => DownloadSDK(version, downloadOnly, out var dir, progressDelegate, performDefinitionUpdate), ar =>
            {
                try
                {
                    AsyncHelper.EndExecute(ar);
                    try
                    {
                        completeDelegate?.Invoke();
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(LogCat, ex, "Unknown error");
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex, "Failed to download SDK");
                    downloadErrorDelegate?.Invoke(ex);
                }
            }, true);
        }

        /// <summary>
        /// Tries DownloadAndInstallSDKImpl up to 10 times without delay: attempts 1 to 9 are logged
        /// and retried, and the 10th failure is rethrown. InstallingSDK is reset on entry and set
        /// in finally, whatever the outcome.
        /// </summary>
        internal static void DownloadSDK(string version, bool downloadOnly, out string extractLocation, SDKDownloader.DownloadProgress progressDelegate, bool performDefinitionUpdate = false)
        {
            int attempts = 0;
            InstallingSDK.Reset();
            extractLocation = null;
            Log.Info(LogCat, string.Format("{0} version: {1}, downloadOnly: {2}, performDefinitionUpdate: {3}", "DownloadSDK", version, downloadOnly, performDefinitionUpdate));
            try
            {
                while (true)
                {
                    try
                    {
                        DownloadAndInstallSDKImpl(version, downloadOnly, out extractLocation, progressDelegate, performDefinitionUpdate, false);
                        return;
                    }
                    catch (Exception ex)
                    {
                        attempts++;
                        Log.Exception(LogCat, ex, "Unknown error");
                        if (attempts >= 10)
                        {
                            Log.Exception(LogCat, ex, "Failed to download SDK, giving up");
                            throw;
                        }
                    }
                }
            }
            finally
            {
                InstallingSDK.Set();
            }
        }
        #endregion

        #region License
        static object LICENCE_UPDATE_LOCK = new object();
        /// <summary>
        /// Picks the anti-phishing key when apc is true, otherwise the antivirus key. It downloads
        /// a new key set when the key is missing or expired, or when more than 24 hours have passed
        /// since the last update and readOnly is false. For example, a valid key last updated 25
        /// hours ago is refetched unless readOnly is true. Download errors are only logged.
        /// </summary>
        public static void UpdateAviraLicenceFile(bool apc, bool readOnly = false)
        {
            lock (LICENCE_UPDATE_LOCK)
            {
                Log.Info(LogCat, $"UpdateAviraLicenceFile:Antipock={apc}");

                var licencePath = PathHelper.Combine(SavapiDirectory, "licence.key");
                // Reloads the persisted licence store so the fetch decision uses what is saved,
                // not an earlier in-memory copy.
                Loadable<AvLicence>.ReloadInstance();
                var key = Loadable<AvLicence>.Instance.GetLicence(apc ? KeyType.AntiPhishing : KeyType.Antivirus);

                // Expires and LastUpdate are Unix seconds, compared against the current UTC time
                // converted the same way.
                bool fetch = key == null || key.Expires < DateTime.UtcNow.ToUnixTimestamp();

                // fetch every 24 hours
                bool checkLimit = (DateTime.UtcNow - Loadable<AvLicence>.Instance.LastUpdate.ToDateTime(DateTimeKind.Utc)).TotalHours > 24;

                if (fetch || (checkLimit && !readOnly))
                {
                    try
                    {
                        Log.Info(LogCat, $"DOWNLOADING: key == null: {key == null} notExpired: {fetch} lastExpired: {key?.Expires.ToDateTime(DateTimeKind.Utc)} checkLimit: {checkLimit}");

                        // A successful response replaces the whole key collection, not just the
                        // selected key, and stamps LastUpdate so the 24-hour check restarts.
                        var response = new APIClient(AppState.Config.ApiServiceUrl, new Version(SSApp.VERSION_STRING), true).ExecuteRequest(new GetAvLicenseRequest());
                        Console.WriteLine(response.Result.License);
                        var kc = response.Result.Desererialise();

                        Loadable<AvLicence>.Instance.AvLicences = kc;
                        Loadable<AvLicence>.Instance.LastUpdate = DateTime.UtcNow.ToUnixTimestamp();
                        Loadable<AvLicence>.SaveInstance();
                        Log.Info(LogCat, "DOWNLOADING SUCCESS!");

                    }
                    catch (Exception ex)
                    {
                        Log.Error(LogCat, "DOWNLOADING ERROR");
                        Log.Exception(LogCat, ex, "Unknown error");
                    }
                }
                // Re-read after any fetch. A key that is still missing throws, while an expired
                // key is only logged and is still used below.
                key = Loadable<AvLicence>.Instance.GetLicence(apc ? KeyType.AntiPhishing : KeyType.Antivirus);

                if (key == null)
                    throw new NullReferenceException("License does not exist");

                if (key.Expires < DateTime.UtcNow.ToUnixTimestamp())
                    Log.Info(LogCat, $"AV License has expired! antipock: {apc} expiryUtc: {key.Expires}");

                ProductId = (uint)key.ProductId;

                // readOnly skips writing the key file but ProductId has already been updated;
                // otherwise the raw key bytes overwrite licence.key.
                if (!readOnly)
                {
                    File.WriteAllBytes(licencePath, key.Key);
                    Log.Info(LogCat, $"licence key saved at \"{licencePath}\"");
                }
            }
        }
        #endregion

        #region Download

        private static void DownloadSDKImpl(string version, string extractLocation, SDKDownloader.DownloadProgress progressDelegate, bool infiniteRetries)
        {
            // The downloaded archive is kept under the user's application-data folder, in a folder
            // named by brand and version, and passed to the downloader as its backup path.
            var backupNamePath = PathHelper.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Loadable<Config>.Instance.BrandName, version);

            SDKDownloader.DownloadAndExctractZipFile(GetSDKDownloadUrlForPlatform(version), backupNamePath, extractLocation, progressDelegate, null, null, infiniteRetries);
        }

        /// <summary>
        /// There are three outcomes. With downloadOnly it downloads and extracts into
        /// UpdatesDirectory/SDK&lt;version&gt;, e.g. SDK8.0.0, and leaves extractLocation pointing
        /// there. If the SDK is installed and current, it optionally updates definitions and
        /// returns extractLocation as null. Otherwise it downloads, has WinUpdateHandler replace
        /// the SDK from the extracted folder, then optionally updates definitions.
        /// </summary>
        private static void DownloadAndInstallSDKImpl(string version, bool downloadOnly, out string extractLocation, 
            SDKDownloader.DownloadProgress progressDelegate, bool performDefinitionUpdate = false, bool infinteRetries = false)
        {
            extractLocation = Path.Combine(AppInfo.UpdatesDirectory, "SDK" + version);

            Log.Info(LogCat, "DownloadSDK extractLocation: " + extractLocation);

            if (downloadOnly)
            {
                // this call wont return until download and installation is complete, so handle what you want to happen in progress event
                DownloadSDKImpl(version, extractLocation, progressDelegate, infinteRetries);
                return;
            }

            if (IsSDKInstalled && !IsSDKUpdateRequired)
            {
                if (performDefinitionUpdate)
                    PerformDefinitionUpdate(progressDelegate);
                extractLocation = null;
                return;
            }


            // Progress starts at 0 with DownloadingUpdate when files already exist, else
            // Downloading. progressDelegate must be non-null on this path because it is invoked
            // directly.
            progressDelegate.Invoke(0, IsSDKInstalled ? SDKDownloader.SDKStatus.DownloadingUpdate : SDKDownloader.SDKStatus.Downloading);

            // trigger caller progress function, since we get to this point it knows the av sdk will download
            DownloadSDKImpl(version, extractLocation, progressDelegate, infinteRetries);

            var hdlr = new WinUpdateHandler();
            hdlr.ReplaceSDKIndependently(version, extractLocation);

            if (performDefinitionUpdate)
                PerformDefinitionUpdate(progressDelegate);
        }

        /// <summary>
        /// Prefers downloading fresh definitions. If that fails, it falls back to
        /// UpdateAviraDefinitions, which runs the definitions updater without a new download.
        /// </summary>
        private static void PerformDefinitionUpdate(SDKDownloader.DownloadProgress progressDelegate)
        {
            try
            {
                FetchVdfFilesThreadSafe(progressDelegate, true);
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, "Failed to fetch updated definitions. Attempting to use local ones...");
                Log.Info("KILLING MENU! with a pop! bang! pow!");
                UpdateAviraDefinitions(progressDelegate);
            }
        }

        internal static void CopyPostInstallFiles()
        {
            Log.Info(LogCat, "Copying av service EXEs..., files available: " + Antivirus.AvgioDll);
            Antivirus.CopyAvgioDll();
        }

        /// <summary>
        /// Exceptions thrown while setting up the async call are logged and swallowed; failures
        /// reported by the service go to errorDelegate instead.
        /// </summary>
        private static void UpdateAviraDefinitionsWithGUIProcess(SDKDownloader.DownloadProgress progressDelegate = null, SDKDownloader.DownloadError errorDelegate = null, SDKDownloader.DownloadCompleted completedDelegate = null, bool serviceDisconnectedIsError = true)
        {
            try
            {
                // Blocks the calling thread until the service reports either an error or
                // completion, or the IPC call fails.
                using (ManualResetEvent mre = new ManualResetEvent(false))
                {
                    UpdateAviraDefinitionsWithGUIProcessAsync(progressDelegate, ex => {
                        errorDelegate?.Invoke(ex);
                        mre.Set();
                    }, () => {
                        completedDelegate?.Invoke();
                        mre.Set();
                    }, serviceDisconnectedIsError);

                    mre.WaitOne();
                }
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, "Unknown error");
            }
        }
        /// <summary>
        /// Same subscribe-once pattern as BeginDownloadSDKWithGUIProcess, applied to the service's
        /// definitions events, with the IPC call asking the service to update definitions.
        /// </summary>
        private static IAsyncResult UpdateAviraDefinitionsWithGUIProcessAsync(SDKDownloader.DownloadProgress progressDelegate = null, SDKDownloader.DownloadError errorDelegate = null, SDKDownloader.DownloadCompleted completedDelegate = null, bool serviceDisconnectedIsError = true)
        {
            Func<bool> unregister = null;
            int subscribed = 1;

            void _progressDelegate(object sender, SDKDownloadEventArgs args) => progressDelegate?.Invoke(args.Progress, args.Status);
            void _errorDelegate(object sender, SDKDownloadEventArgs args)
            {
                if (unregister())
                    errorDelegate?.Invoke(args.Error);
            }
            void _completedDelegate(object sender, SDKDownloadEventArgs args)
            {
                if (unregister())
                    completedDelegate?.Invoke();
            }
            void _disconnectedDelegate(object sender, EventArgs e)
            {
                if (!serviceDisconnectedIsError)
                    return;

                Exception ex = new Exception(@_("The antivirus service is not running. Make sure the antivirus service is started and running."));
                _errorDelegate(null, new SDKDownloadEventArgs { Error = ex });
            }

            unregister = () =>
            {
                if (Interlocked.Exchange(ref subscribed, 0) == 0)
                    return false;
                AntivirusServiceCallbacks.Instance.AviraDefinitionsProgress -= _progressDelegate;
                AntivirusServiceCallbacks.Instance.AviraDefinitionsError -= _errorDelegate;
                AntivirusServiceCallbacks.Instance.AviraDefinitionsComplete -= _completedDelegate;
                AntivirusServiceCallbacks.Instance.Disconnected -= _disconnectedDelegate;
                return true;
            };

            AntivirusServiceCallbacks.Instance.AviraDefinitionsProgress += _progressDelegate;
            AntivirusServiceCallbacks.Instance.AviraDefinitionsError += _errorDelegate;
            AntivirusServiceCallbacks.Instance.AviraDefinitionsComplete += _completedDelegate;
            AntivirusServiceCallbacks.Instance.Disconnected += _disconnectedDelegate;

            return IpcClients.Invoke((IAntivirusService av) => av.Wrapper().UpdateAviraDefinitions(), ar => 
            {
                try
                {
                    IpcClients.EndInvoke(ar);
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex);
                    _errorDelegate(null, new SDKDownloadEventArgs { Error = ex });
                }
            }, true, false);
        }

        /// <summary>
        /// Updates definitions in this process. It refreshes the anti-phishing licence, starts
        /// DefinitionsUpdater and polls UpdatingDone every 200 ms while reporting progress. Any
        /// exception is logged and handed to errorDelegate without rethrowing, and completeDelegate
        /// runs only on success.
        /// </summary>
        internal static void UpdateAviraDefinitions(SDKDownloader.DownloadProgress progressDelegate = null, SDKDownloader.DownloadError errorDelegate = null, SDKDownloader.DownloadCompleted completeDelegate = null)
        {
            try
            {
                progressDelegate?.Invoke(0, SDKDownloader.SDKStatus.InstallingDefinitionsUpdate);
                UpdateAviraLicenceFile(true);


                double progress = 0;
                double change = 1;
                var updater = new DefinitionsUpdater();
                updater.UpdateDefinitions();
                while (!updater.UpdatingDone.WaitOne(200))
                {
                    if (progress < 1)
                    {
                        // Each tick adds 0.5% of what remains, so progress approaches 1 without
                        // reaching it: 0, 0.005, 0.009975, and about 0.63 after 200 ticks (roughly
                        // 40 seconds).
                        change = 1 - progress;
                        progress += change * .005;
                        progressDelegate?.Invoke(progress, SDKDownloader.SDKStatus.InstallingDefinitionsUpdate);
                    }
                }

                completeDelegate?.Invoke();
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, "Unknown error");
                errorDelegate?.Invoke(ex);
            }
        }

        #endregion

        #region Vdf files
        /// <summary>
        /// Read outside the lock so callers that do not want to wait can return at once while a
        /// fetch is running.
        /// </summary>
        private static bool _updatingVdfs = false;
        private static object VDF_UPDATE_LOCK = new object();
        /// <summary>
        /// Fetches only when the SDK directory has no top-level .vdf file, and waits for a fetch
        /// already in progress. Directory.GetFiles in HasVdfFiles throws if the directory does not
        /// exist.
        /// </summary>
        public static void EnsureVdfFilesExist()
        {
            if (!HasVdfFiles())
              FetchVdfFilesThreadSafe(null, true);
        }

        /// <summary>
        /// Progress sink for the running fetch. The first non-null delegate is kept, later callers'
        /// delegates are ignored while it is set, and it is cleared when the fetch ends.
        /// </summary>
        static SDKDownloader.DownloadProgress _currentVdfProgressDelegate;
        /// <summary>
        /// With waitForExistingUpdate false, a running fetch makes this return at once. Otherwise
        /// it records whether a fetch was running on entry. If one was, it waits on the lock until
        /// that fetch ends and returns without fetching again. If none was, it downloads and
        /// extracts definitions, then runs UpdateAviraDefinitions with the current progress
        /// delegate.
        /// </summary>
        static void FetchVdfFilesThreadSafe(SDKDownloader.DownloadProgress progress, bool waitForExistingUpdate)
        {
            if (!waitForExistingUpdate && _updatingVdfs)
                return;

            bool previousFetch = _updatingVdfs;
            if (_currentVdfProgressDelegate == null)
                _currentVdfProgressDelegate = progress;

            lock (VDF_UPDATE_LOCK)
            {
                // check again incase first check waited for an existing run
                if (previousFetch)
                    return;
                
                
                _updatingVdfs = true;
                try
                {
                    _FetchVdfFiles();

                    UpdateAviraDefinitions(_currentVdfProgressDelegate);
                }
                finally
                {
                    _updatingVdfs = false;
                    _currentVdfProgressDelegate = null;
                }
            }
        }

        private static void _FetchVdfFiles()
        {
            Log.Info(LogCat, "FetchVdfFiles");

            var dt = DateTime.UtcNow;
            // The archive name carries the Unix seconds at the start of the fetch, e.g.
            // avifa.<seconds>.7z under the brand folder in application data.
            var outputPath = PathHelper.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Loadable<Config>.Instance.BrandName, string.Format("avifa.{0}.7z", dt.ToUnixTimestamp(DateTimeKind.Utc)));

            var downloadPath = outputPath;
            long downloadSize = NetUtil.GetDownloadSize(DEFINITION_URI);

            while (true) {

                Log.Info(LogCat, "Starting def download");

                try
                {
                    // A file left by an earlier failed attempt is kept unless the remote size has
                    // changed or more than 60 minutes have passed since dt. In that case it is
                    // deleted and the size and time baselines are reset.
                    if (File.Exists(outputPath))
                    {
                        var newSize = NetUtil.GetDownloadSize(DEFINITION_URI);
                        if (newSize != downloadSize || (DateTime.UtcNow - dt).TotalMinutes > 60)
                        {
                            File.Delete(outputPath);
                            downloadSize = newSize;
                            dt = DateTime.UtcNow;
                        }
                    }

                    downloadPath = FileDownloader.DownloadFile(
                    DEFINITION_URI,
                        outputPath,
                    (p) => _currentVdfProgressDelegate?.Invoke(p, SDKDownloader.SDKStatus.DownloadingDefinitions),
                        LogCat);
                }
                catch (DownloadNotFoundException dnfex) {
                    Log.Exception(LogCat, dnfex);
                    throw;
                } catch (Exception ex)
                {
                    Log.Exception(LogCat, ex);
                    Log.Info(LogCat, "Retrying...");
                    Sleeper.Sleep(2000);
                    continue;
                }

                Log.Info(LogCat, "Avira definitions downloaded, extracting...");
                // The archive is extracted directly into the SDK directory, with extraction
                // progress reported as ExtractingDefinitions.
                FileDownloader.ExtractFile(SavapiDirectory, downloadPath, (p, extracted, files) => _currentVdfProgressDelegate?.Invoke(p, SDKDownloader.SDKStatus.ExtractingDefinitions), false, LogCat);

                break;
            }


            // The extraction must leave at least one top-level .vdf file; otherwise the fetch
            // fails, and DefinitionsUpdatedUtc is stamped only after this check passes.
            if (!HasVdfFiles())
            {
                Log.Info(LogCat, "Vdf files do not exist post extraction!");
                throw new Exception("Vdf files do not exist post extraction");
            }

            Log.Info(LogCat, "Av definitions FetchVdfFiles success!");

            Loadable<AntivirusConfig>.Instance.DefinitionsUpdatedUtc = DateTime.UtcNow.ToUnixTimestamp();
            Loadable<AntivirusConfig>.SaveInstance();
        }

        public static bool HasVdfFiles()
        {
            return Directory.GetFiles(SavapiDirectory, "*.vdf").Length > 0;
        }
        #endregion

        #region WithGUIProcess
        /// <summary>
        /// Receives the failed result when on-access driver installation reports an error during
        /// initialisation.
        /// </summary>
        public delegate void AviraSDKInitialiseError(AvOperationResult result);
        
        /// <summary>
        /// Initialises the SDK through the antivirus service. For a paid account, it only reloads
        /// the SDK with driver install when the service reports it already initialised, optionally
        /// enables realtime scanning, and returns. Otherwise it optionally updates definitions
        /// (blocking, failures logged), then asks the service to install the driver if needed and
        /// initialise the SDK. Progress goes 0, .3, .6, .9, then 1. IPC failures are rethrown.
        /// </summary>
        public static void InitialiseSDKWithGUIProcess(SDKDownloader.DownloadProgress progressDelegate, bool enableRealtimeNow, bool updateDefinitions=true, AviraSDKInitialiseError inititalisationError = null)
        {
            if (Loadable<Account>.Instance.IsPaid)
            {
                var initReloadTask = IpcClients.Invoke((IAntivirusService i) =>
                {
                    if (i.Wrapper().IsAntivirusInitialised())
                    {
                        Log.Info(LogCat, "Reloading antivirus SDK!");
                        i.Wrapper().ReloadAntivirusSDKWithDriverInstall();

                        if (enableRealtimeNow)
                        {
                            Log.Info(LogCat, "Enabling realtime scanner!");
                            i.Wrapper().EnableRealtimeScanner(true);
                        }
                    }
                }, null, true, false);

                try
                {
                    // EndInvoke blocks until the IPC call finishes and rethrows its failure, so
                    // the paid path completes synchronously.
                    IpcClients.EndInvoke(initReloadTask);
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex);
                    throw;
                }

                return;
            }
            IsInitialised = true;
            Log.Info(LogCat, "Initialising Avira SDK...");
            if (updateDefinitions)
            {
                try
                {
                    UpdateAviraDefinitionsWithGUIProcess(progressDelegate, null, null, true);
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex);
                }
            }

            AppState.Analytics.StopAction(UsageAction.AntivirusInstall);

            // progressDelegate is invoked without null checks from here on, so it must be non-null
            // on the non-paid path.
            progressDelegate.Invoke(0, SDKDownloader.SDKStatus.InstallingAv);
            var initTask = IpcClients.Invoke((IAntivirusService av) =>
            {
                progressDelegate.Invoke(.3, SDKDownloader.SDKStatus.InstallingAv);
                Loadable<DriverState>.ReloadInstance();

                // skip free scan trial since it runs on apprin
                if (!Loadable<DriverState>.Instance.OnAccessDriverInstalled || !DriverInstaller.IsDriverServiceInstalled())
                {
                    if (IntelRapidStorageDriverCheck.HasConflictingDriver(out var driverName))
                    {
                        Log.Info(LogCat, $"found conflicting driver...");
                        AppState.Analytics.SendData("unsupported_antivirus", driverName, true);
                    }
                    // Free scan trial accounts skip driver installation. A driver error result
                    // goes to inititalisationError, but initialisation still continues.
                    if (!Loadable<CyleRia.User.Account>.Instance.IsFreeScanTrial)
                    {
                        Log.Info(LogCat, "Installing Avira OA driver..");
                        var result = av.Wrapper().InstallOnAccessDriver();

                        if (result.HasError)
                            inititalisationError?.Invoke(result);
                    }
                }

                progressDelegate.Invoke(.6, SDKDownloader.SDKStatus.InitialisingAv);
                Log.Info(LogCat, "Initialising AV SDK, enable av : " + enableRealtimeNow + " ! ");
                av.Wrapper().InitializeAntivirusSDK(enableRealtimeNow);
            }, null, true, false);

            try
            {
                IpcClients.EndInvoke(initTask);
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex);
                throw;
            }

            progressDelegate.Invoke(.9, SDKDownloader.SDKStatus.InstalledAv);

            // Handlers receive the same progress delegate after the SDK reports installed and
            // before the final Completed report.
            OnInitialiseSDK?.Invoke(progressDelegate);
            progressDelegate.Invoke(1, SDKDownloader.SDKStatus.Completed);

            Log.Info(LogCat, "Finished installing SDK");
        }

        /// <summary>
        /// Signature of OnInitialiseSDK handlers, which receive the caller's progress delegate.
        /// </summary>
        public delegate void InitialiseSDKEvent(SDKDownloader.DownloadProgress progressDelegate);
        #endregion

        /// <summary>
        /// Selects which URL template GetSDKDownloadUrlByType fills in: 32- or 64-bit, zip or 7z
        /// archive.
        /// </summary>
        public enum ZipType
        {
            ZIP32 = 0,
            ZIP64 = 1,
            SevenZ32 = 2,
            SevenZ64 = 3,
        }
    }
}
