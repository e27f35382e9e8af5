/*
 * Runs as a Windows service that starts a set of in-process IPC servers, brings the antivirus
 * engine and URL blocker up on background threads, reports its state to the Service Control
 * Manager, and later launches the desktop client. OnStart runs migration cleanup, permission and
 * manifest fixes, and a registry flag before starting the servers, then queues background work and
 * a delayed client launch. OnStop and OnShutdown both go through StopEverything, which pauses
 * scanning, disables URL blocking, stops the servers and writes the Security Center product state.
 * Session events, LaunchAppDelayed and RefreshWscStateWhenLoaded share one ManualResetEvent:
 * logoff sets it to cancel pending waits, and each new delayed launch resets it.
 */
using AviraLib;
using Engine.Win;
using Engine.Win.ContextMenu;
using Engine.Win.ipc.Antivirus;
using Engine.Win.ipc.Applications;
using Engine.Win.ipc.JunkShredder;
using Engine.Win.ipc.SSApp;
using Engine.Win.ipc.StartupPrograms;
using Engine.Win.ipc.UrlBlock;
using Engine.Win.ipc.VPN;
using Engine.Win.UrlBlock;
using Engine.Win.wsc;
using Microsoft.Win32;
using CyleRia.Api;
using CyleRia.User;
using SharedDesktop;
using SharedDesktop.UI;
using StringTables;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using Utilizr;
using Utilizr.Async;
using Utilizr.Info;
using Utilizr.IPC;
using Utilizr.Logging;
using Utilizr.Windows;
using IAntivirusService = Engine.Win.ipc.Antivirus.IAntivirusService;
using IAntivirusServiceCallbacks = Engine.Win.ipc.Antivirus.IAntivirusServiceCallbacks;

namespace SecurityService
{
    public class SecurityService : ServiceBase
    {
        private const string LOG_CAT = "security_service";

        /// <summary>
        /// Disposed in Dispose only when it is non-null.
        /// </summary>
        private System.ComponentModel.IContainer components;

        [DllImport("advapi32.dll", SetLastError = true)] //had to use PInvoke to communicate with the SCM, an attempt with System.ServiceProcess.ServiceBase.Stop resulted in no notification of stop to the SCM
        private static extern bool SetServiceStatus(IntPtr handle, ref ServiceStatus serviceStatus);

        /// <summary>
        /// Read once by OnStart to choose the client launch options and then reset to false, so
        /// setting it affects only the next OnStart.
        /// </summary>
        public static bool ShouldForceNoClientDelay { get; set; }
        public static bool OpenAppInForeground { get; set; }

        /// <summary>
        /// Manual-reset, so once logoff sets it, it stays signalled and every pending wait in
        /// LaunchAppDelayed and RefreshWscStateWhenLoaded returns early until the next
        /// LaunchAppDelayed resets it.
        /// </summary>
        private ManualResetEvent _launchAppAbort = new ManualResetEvent(false);

        public SecurityService()
        {
            Log.Info(StringTable.StringEntry62(), StringTable.StringEntry63());
            // InitializeComponent assigns ServiceName first; the assignment below overwrites it,
            // so the constructor's value is the one in effect.
            InitializeComponent();
            // These flags are what make the base class route session change and shutdown
            // notifications to OnSessionChange and OnShutdown.
            CanHandleSessionChangeEvent = true;
            CanShutdown = true;
            ServiceName = StringTable.StringEntry44();
            LogC.FileName = StringTable.StringEntry64();
            Log.Info(StringTable.StringEntry62(), StringTable.StringEntry65());
        }

        protected override void OnStart(string[] args)
        {
            // A null args array is replaced by an empty one so the join and the later Contains
            // checks never see null.
            Log.Info(StringTable.StringEntry62(), StringTable.StringEntry66(), string.Join(StringTable.StringEntry8(), args ?? new string[0]));
            // Hooked before any other startup work so that failures in the background tasks queued
            // below are also logged and reported.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            AppCenterHelper.Initialise();

            try
            {
                MigrationCleanup();
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }

            // Not wrapped in a try, so an exception from the permission changes escapes OnStart
            // before any server starts.
            ValidatePermissions();

            SetupManifestPaths();

            ContextMenuHelper.CreateContextMenus();

            try
            {
                AppState.SetLanguage();
                // The key is opened writable. The subkey is created if missing, and the DWORD is
                // seeded with 0 only when the value is absent, so an existing value survives
                // restarts. Any failure, including a null key, is logged and startup continues.
                var key = RegistryHelper.GetKeyFromPath(StringTable.StringEntry67(), StringTable.StringEntry17(), true);
                var flagKey = key.OpenSubKey(StringTable.StringEntry68(), true);
                if (flagKey == null)
                {
                    flagKey = key.CreateSubKey(StringTable.StringEntry68());
                }

                if (flagKey.GetValue(StringTable.StringEntry69()) == null)
                {
                    flagKey.SetValue(StringTable.StringEntry69(), 0, RegistryValueKind.DWord);
                }
            }
            catch (Exception e)
            {
                Log.Exception(e, StringTable.StringEntry70());
            }

            try
            {
                // Servers start in this order. An exception from any of them except the URL
                // blocker reaches the outer catch, which stops everything and exits the process
                // with -1.
                SingletonServiceHelper<SSAppService, ISSAppService, ISSAppServiceCallbacks>.StartServer(StringTable.StringEntry23());
                SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.StartServer(StringTable.StringEntry24());
                SingletonServiceHelper<ApplicationsService, IApplicationsService, IApplicationsServiceCallbacks>.StartServer(StringTable.StringEntry25());
                SingletonServiceHelper<JunkShredderService, IJunkShredderService, IJunkShredderServiceCallbacks>.StartServer(StringTable.StringEntry26());
                SingletonServiceHelper<StartupProgramsService, IStartupProgramService, IStartupProgramServiceCallbacks>.StartServer(StringTable.StringEntry27());

                SingletonServiceHelper<VpnService, IVpnService, IVpnServiceCallbacks>.StartServer(StringTable.StringEntry28());
                
                // Only a TargetInvocationException from the URL blocker server is handled here; it
                // is logged and startup continues without URL blocking. Any other exception type
                // still reaches the outer catch.
                try
                {
                    SingletonServiceHelper<UrlBlockerService, IUrlBlockerService, IUrlBlockerServiceCallbacks>.StartServer(StringTable.StringEntry29());
                }
                catch (TargetInvocationException e)
                {
                    Log.Exception(e);
                    if (e.InnerException is DllNotFoundException exc)
                    {
                        Log.Exception(exc, StringTable.StringEntry30());
                        // When the inner exception is a DllNotFoundException whose lowercased
                        // message contains the string-table fragment, a repair update check is
                        // requested through the app server. It runs only if the last repair update
                        // is at least 24 hours old; otherwise only a log line is written.
                        if (exc.Message.ToLowerInvariant().Contains(StringTable.StringEntry31()))
                        {
                            if (Loadable<Updates>.Instance.LastRepairUpdateAtLeast24HoursOld)
                            {
                                SingletonServiceHelper<SSAppService, ISSAppService, ISSAppServiceCallbacks>.Instance.Wrapper().CheckForUpdates(StringTable.StringEntry32(), false, true);
                            }
                            else
                            {
                                Log.Info(StringTable.StringEntry33());
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Exception(e);
                this.StopEverything();
                Environment.Exit(-1);

            }

            try
            {
                // Signals the shared service-running event after the servers are up; a failure is
                // logged and does not stop startup.
                Engine.Win.ServiceMutex.ServiceRunning.Set();
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }


            //load antivirus stuff
            if (Loadable<CyleRia.Api.ApiCredentials>.Instance.IsLoggedIn && AviraSDK.IsSDKInstalled && Loadable<CyleRia.User.Account>.Instance.DeviceIsLicencedOrEvaluationActive && !DriverInstaller.RequiresDriverUpgrade())
            {
                Log.Info(StringTable.StringEntry62(), StringTable.StringEntry71());
                // Runs on a background thread so OnStart is not blocked by SDK initialisation. It
                // is queued only when the user is logged in, the SDK is installed, the device is
                // licensed or in evaluation, and no driver upgrade is pending.
                AsyncHelper.BeginExecute(() =>
                {
                    try
                    {
                        // Real-time scanning is requested only if all four hold: an active paid or
                        // trial account, a licensed device, the autostart setting, and an
                        // installed on-access driver. If any one is false, the SDK starts without
                        // it.
                        var onAccess = Loadable<Account>.Instance.IsActivePaidOrTrial && Loadable<Account>.Instance.DeviceIsLicenced && Loadable<SharedDesktop.Settings>.Instance.AutostartRealtimeScanner && Loadable<DriverState>.Instance.OnAccessDriverInstalled;
                        Log.Info(StringTable.StringEntry62(), string.Format(StringTable.StringEntry128(), StringTable.StringEntry129(), onAccess));
                        SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.Instance.Wrapper().InitializeAntivirusSDK(onAccess);
                    }
                    catch (Exception e)
                    {
                        Log.Exception(StringTable.StringEntry130(), e);
                    }
                }, null, false);
            }

            //Ensure the UrlBlocker is enabled if it should be
            if (Loadable<ApiCredentials>.Instance.IsLoggedIn && AviraSDK.IsSDKInstalled && Utilizr.StringEx.IsNotNullOrEmpty(Loadable<Account>.Instance.PlanCode) && WebshieldSettingHelper.EnableWebshield)
            {
                AsyncHelper.BeginExecute(() =>
                {
                    try
                    {
                        // Enable reports failure by returning an exception instead of throwing. A
                        // non-null result is rethrown as an IPCException so the catch logs it the
                        // same way as a thrown error.
                        var exc = SingletonServiceHelper<UrlBlockerService, IUrlBlockerService, IUrlBlockerServiceCallbacks>.Instance.Wrapper().Enable();
                        if (exc != null)
                            throw new IPCException(exc.Message);
                    }
                    catch (Exception e)
                    {
                        Log.Exception(StringTable.StringEntry130(), e);
                    }
                }, null, false);
            }


            AsyncHelper.BeginExecute(() =>
            {
                // The licence file update and Security Center registration are skipped only for a
                // free-scan trial account that has no previous scan results. Both also require the
                // SDK and a logged-in user.
                if (!Loadable<CyleRia.User.Account>.Instance.IsFreeScanTrial || Loadable<SharedDesktop.UI.UIState>.Instance.HasPreviousScanResults)
                {
                    if (AviraSDK.IsSDKInstalled && Loadable<ApiCredentials>.Instance.IsLoggedIn)
                    {
                        AviraSDK.UpdateAviraLicenceFile(true, false);
                        SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.Instance.Wrapper().RegisterWSC();
                    }
                }
            }, null, false);

            Log.Info(StringTable.StringEntry62(), StringTable.StringEntry72());
            try
            {
                // Other ServiceStatus fields keep their default of zero; only the running state is
                // reported here.
                ServiceStatus serviceStatus = new ServiceStatus
                {
                    dwCurrentState = ServiceState.SERVICE_RUNNING
                };
                SetServiceStatus(this.ServiceHandle, ref serviceStatus);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            AsyncHelper.BeginExecute(() =>
            {

                while (true)
                {
                    // The sleep comes first, so the first refresh happens an hour after start.
                    // Exceptions are logged and the loop keeps going for the life of the process.
                    Sleeper.Sleep((int)TimeSpan.FromHours(1).TotalMilliseconds);
                    try
                    {
                        SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.Instance.Wrapper().UpdateWscState();
                    }
                    catch (Exception e)
                    {
                        Log.Exception(e);
                    }
                }
            }, null, false);

            AsyncHelper.BeginExecute(() =>
            {

                while (true)
                {
                    try
                    {
                        // Blocks with no timeout until the shared invalidate event is signalled,
                        // then asks the app server to recompute its update timer interval and goes
                        // back to waiting.
                        Engine.Win.ServiceMutex.TesterInvalidateService.SafeWaitOne(Timeout.Infinite, false);
                        SingletonServiceHelper<SSAppService, ISSAppService, ISSAppServiceCallbacks>.Instance.InvalidateUpdateTimerInterval();
                    }
                    catch (Exception e)
                    {
                        Log.Exception(StringTable.StringEntry127(), e);
                    }
                }
            }, null, false);

            Log.Info(StringTable.StringEntry62(), StringTable.StringEntry73());

            // Example: args containing only the no-delay entry, with both static flags false,
            // gives a delay of 0, stayInSystemTray true and forPostUpdate true. Adding the
            // foreground entry makes stayInSystemTray false.
            bool forceNoDelay = ShouldForceNoClientDelay || (args != null && args.Contains(StringTable.StringEntry74()));
            bool openInForeground = args != null && args.Contains(StringTable.StringEntry75());
            bool dontStayInSystemTray = (
                (args != null && args.Contains(StringTable.StringEntry14())) ||
                OpenAppInForeground ||
                openInForeground
                );

            // 10000 ms gives a 10 s default delay. The no-delay argument or flag also marks the
            // launch as post-update.
            int delay = forceNoDelay ? 0 : 10000;
            LaunchAppDelayed(delay, !dontStayInSystemTray, forceNoDelay);

            // Cleared after being read so the next start falls back to the normal delay and tray
            // behaviour unless they are set again.
            ShouldForceNoClientDelay = false;
            OpenAppInForeground = false;

            // false skips the extra five-minute wait that RefreshWscStateWhenLoaded applies only
            // to session changes.
            RefreshWscStateWhenLoaded(false);


        }

        /// <summary>
        /// The API and definition versions are gathered in their own try so that a failing
        /// antivirus server does not stop the error report. A null definition version falls back to
        /// a string-table value. The log is flushed before the process exits with code 0.
        /// </summary>
        private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Log.Exception(StringTable.StringEntry76(), e.ExceptionObject as Exception);

            var raygunStuff = new Dictionary<string, object>();
            try
            {
                raygunStuff[StringTable.StringEntry77()] = SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.Instance.Wrapper().GetApiVersion();

                raygunStuff[StringTable.StringEntry78()] = SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.Instance.Wrapper().GetDefinitionVersion()?.Version?.ToString() ?? StringTable.StringEntry79();

            }
            catch (Exception)
            {
                //Not that critical
            }

            RaygunHelper.SendRaygunError(e.ExceptionObject as Exception, StringTable.StringEntry44(), raygunStuff);

            LogC.Flush();
            Environment.Exit(0);
        }

        protected override void OnStop()
        {
            // The 100000 ms wait hint gives the SCM 100 seconds of STOP_PENDING while
            // StopEverything runs, then STOPPED is reported.
            ServiceStatus serviceStatus = new ServiceStatus
            {
                dwWaitHint = 100000,
                dwCurrentState = ServiceState.SERVICE_STOP_PENDING
            };
            SetServiceStatus(ServiceHandle, ref serviceStatus);

            StopEverything();
            serviceStatus = new ServiceStatus
            {
                dwCurrentState = ServiceState.SERVICE_STOPPED
            };
            SetServiceStatus(ServiceHandle, ref serviceStatus);
        }

        /// <summary>
        /// Steps run in a fixed order: pause real-time scanning, disable the URL blocker, stop the
        /// servers and flush the log, then update the Security Center state. Each step has its own
        /// try so a failure does not skip the later ones.
        /// </summary>
        private void StopEverything()
        {
            Log.Info(StringTable.StringEntry62(), StringTable.StringEntry80());
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                //Disable it as soon as possible
                SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.Instance.Wrapper().PauseRealtimeScanner(true);
                // Logs how long the pause took, measured from the stopwatch started above.
                Log.Info(StringTable.StringEntry62(), string.Format(StringTable.StringEntry81(), sw.Elapsed));
            }
            catch (Exception)
            {
                //SDK may throw
            }

            try
            {
                SingletonServiceHelper<UrlBlockerService, IUrlBlockerService, IUrlBlockerServiceCallbacks>.Instance.Wrapper().Disable();
            }
            catch (Exception e)
            {
                Log.Exception(StringTable.StringEntry82(), e);
            }

            try
            {
                SingletonServiceHelper<SSAppService, ISSAppService, ISSAppServiceCallbacks>.StopServer();
                SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.StopServer();
                SingletonServiceHelper<ApplicationsService, IApplicationsService, IApplicationsServiceCallbacks>.StopServer();
                SingletonServiceHelper<JunkShredderService, IJunkShredderService, IJunkShredderServiceCallbacks>.StopServer();
                SingletonServiceHelper<StartupProgramsService, IStartupProgramService, IStartupProgramServiceCallbacks>.StopServer();
                SingletonServiceHelper<VpnService, IVpnService, IVpnServiceCallbacks>.StopServer();
                LogC.Flush();
            }
            catch (Exception)
            {
                //Don't worry about the service not stopping properly here, we're closing, all instances go away when the process is terminated
            }

            // The account is reloaded before IsExpired is read. An expired account reports
            // OffDate, any other reports OnUptoDate, together with the definitions' up-to-date
            // flag.
            Loadable<Account>.ReloadInstance();
            var state = Loadable<Account>.Instance.IsExpired ? WscHelperState.OffDate : WscHelperState.OnUptoDate;
            try
            {
                WSCHelper.SetProductState(state, Loadable<AntivirusConfig>.Instance.UpToDate);
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        protected override void OnShutdown()
        {
            Log.Info(StringTable.StringEntry62(), StringTable.StringEntry83());
            // StopEverything is handed to AsyncHelper instead of being called inline before the
            // base shutdown handling runs.
            AsyncHelper.BeginExecute(this.StopEverything, null, true);
            base.OnShutdown();
            Log.Info(StringTable.StringEntry62(), StringTable.StringEntry84());
        }

        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            base.OnSessionChange(changeDescription);

            // Signalling the abort event on logoff ends any pending delayed launch or Security
            // Center wait without launching the client.
            if (changeDescription.Reason == SessionChangeReason.SessionLogoff)
            {
                Log.Info(StringTable.StringEntry62(), StringTable.StringEntry85());
                _launchAppAbort.Set();
            }

            if (changeDescription.Reason == SessionChangeReason.SessionLogon)
            {
                // Example: 60000 ms is one minute after logon. With DelayStartupGui it becomes
                // five minutes, 300000 ms, the same length RefreshWscStateWhenLoaded waits in that
                // case.
                int delay = 60000;
                if (Loadable<InstallOptions>.Instance.DelayStartupGui)
                {
                    delay = (int)TimeSpan.FromMinutes(5).TotalMilliseconds;
                }
                LaunchAppDelayed(delay);
                RefreshWscStateWhenLoaded(true);
            }
        }

        /// <summary>
        /// The 180000 ms default, three minutes, applies only when a caller omits the delay; both
        /// callers here pass one. stayInSystemTray is passed as both the first and the third
        /// launcher argument.
        /// </summary>
        private void LaunchAppDelayed(int delay = 180000, bool stayInSystemTray = true, bool forPostUpdate = false)
        {
            // Reset before scheduling, so a launch queued after an earlier logoff is not cancelled
            // at once by the still-signalled event.
            _launchAppAbort.Reset();
            AsyncHelper.BeginExecute(() =>
            {
                // WaitOne returns true if logoff signalled the event, which skips the launch. A
                // timeout returns false and launches the client.
                if (!_launchAppAbort.WaitOne(delay))
                {
                    ServiceSideAppLauncher.LaunchApp(stayInSystemTray, forPostUpdate, stayInSystemTray, true);
                }
            }, null, false);

        }

        /// <summary>
        /// Does nothing for free-scan trial accounts. Otherwise it queues a background task that
        /// ensures the named service is running, waits two seconds, then refreshes the Security
        /// Center state.
        /// </summary>
        private void RefreshWscStateWhenLoaded(bool forSessionChange)
        {
            if (Loadable<Account>.Instance.IsFreeScanTrial)
                return;

            AsyncHelper.BeginExecute(() =>
            {
                try
                {
                    // Only for session changes with delayed GUI startup: it waits five minutes,
                    // and a logoff during that time cancels the refresh.
                    if (forSessionChange && Loadable<InstallOptions>.Instance.DelayStartupGui)
                    {
                        if (_launchAppAbort.WaitOne((int)TimeSpan.FromMinutes(5).TotalMilliseconds))
                        {
                            return;
                        }
                    }

                    using (var service = new ServiceController(StringTable.StringEntry131()))
                    {
                        if (service.Status != ServiceControllerStatus.Running)
                        {
                            // Start is skipped when the service is already start-pending, but both
                            // paths then wait up to five minutes for Running. A timeout is only
                            // logged, and the refresh still goes ahead.
                            if (service.Status != ServiceControllerStatus.StartPending) //If it's already starting, don't kick it off again, just wait
                            {
                                try
                                {
                                    service.Start();
                                }
                                catch (Exception e)
                                {
                                    Log.Exception(StringTable.StringEntry62(), e);
                                }
                            }
                            try
                            {
                                service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(5));
                            }
                            catch (System.ServiceProcess.TimeoutException)
                            {
                                Log.Info(StringTable.StringEntry62(), StringTable.StringEntry132());
                            }

                        }
                    }

                    Thread.Sleep(2000);

                    SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.Instance.Wrapper().UpdateWscState();
                }
                catch (Exception e)
                {
                    Log.Exception(StringTable.StringEntry62(), e, StringTable.StringEntry133());
                }
            }, null, true);
        }

        internal static void ValidatePermissions()
        {
            // Admin-only full control is set on the app and quarantine folders, and full control
            // for everyone on the root path. Exceptions are not caught here and propagate to
            // OnStart.
            PermissionsHelper.AdminFullControlOnly(AppInfo.AppDirectory);
            PermissionsHelper.AdminFullControlOnly(Quarantine.QuarantineDir);
            PermissionsHelper.FullControlAll(AppInfo.DirectoryRootPath);
        }

        private static void SetupManifestPaths()
        {
            try
            {
                var appDir = AppInfo.AppDirectory;

                var manifestDir = Path.Combine(appDir, StringTable.StringEntry86());

                // The app directory has two string-table fragments replaced by a third, and
                // trailing copies of that third fragment are trimmed. The result is the path
                // written into the manifests.
                var programDataProgXFileFriendly = StringEx.TrimEnd(appDir.Replace(StringTable.StringEntry57(), StringTable.StringEntry87()).Replace(StringTable.StringEntry88(), StringTable.StringEntry87()), StringTable.StringEntry87());

                // Only files matching the pattern in the manifest folder are read. Files without
                // the placeholder are left untouched, so a rerun after replacement rewrites
                // nothing. One exception stops the remaining files and is logged.
                foreach (var mfFile in Directory.GetFiles(manifestDir, StringTable.StringEntry89()))
                {
                    var content = File.ReadAllText(mfFile);
                    if (content.Contains(StringTable.StringEntry90()))
                    {
                        content = content.Replace(StringTable.StringEntry90(), programDataProgXFileFriendly + StringTable.StringEntry91());
                        File.WriteAllText(mfFile, content);
                    }

                }
            }
            catch (Exception e)
            {
                Log.Exception(StringTable.StringEntry62(), e, StringTable.StringEntry92());
            }

        }

        /// <summary>
        /// Runs through four pairs of an old folder under the app directory and a new directory. An
        /// old folder is deleted recursively only when it still exists and the new directory
        /// already holds the marker file, so data is removed only after the move has completed.
        /// </summary>
        private static void MigrationCleanup()
        {
            //DO NOT CHANGE THIS. Changing this means it could stop migration cleanup doing its job.
            var toCheck = new[]
            {
                new Tuple<string, string>(StringTable.StringEntry93(), AppInfo.LogDirectory),
                new Tuple<string, string>(StringTable.StringEntry94(), AppInfo.DataDirectory),
                new Tuple<string, string>(StringTable.StringEntry95(), AppInfo.CacheDir),
                new Tuple<string, string>(StringTable.StringEntry96(), AppInfo.QueueDirectory),
            };
            foreach (var newCheck in toCheck)
            {
                var oldDir = Path.Combine(AppInfo.AppDirectory, newCheck.Item1);
                var newDat = Path.Combine(newCheck.Item2, StringTable.StringEntry97());

                if (Directory.Exists(oldDir) && File.Exists(newDat))
                {
                    try
                    {
                        Directory.Delete(oldDir, true);
                    }
                    catch (Exception e)
                    {
                        // A failed delete is logged and the loop goes on to the remaining folders.
                        Log.Exception(e);
                    }

                }
            }
        }

        /// <summary>
        /// Releases the components container only on an explicit dispose, then lets the base class
        /// release the service.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Called first in the constructor, which then overwrites the ServiceName set here.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = StringTable.StringEntry98();
        }
    }

}
