/*
 * Acts as the entry point for a Windows service executable. Depending on its command-line
 * arguments it installs or uninstalls its two service registrations, hosts the service components
 * in a console process, or hands control to the Service Control Manager as either the main or the
 * monitor service. Main sets AppInfo, logging and TLS flags before branching, so every path logs
 * to the right file. The two static flags are set once in Main and then steer Install and
 * Uninstall. Registration and deletion go through Shell.Exec, and every cleanup step logs its own
 * failures so the later steps still run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32;
using AviraLib;
using Branding.Desktop;
using Engine.Win.ipc.Antivirus;
using Engine.Win.ipc.Applications;
using Engine.Win.ipc.JunkShredder;
using Engine.Win.ipc.SSApp;
using Engine.Win.ipc.StartupPrograms;
using Engine.Win.ipc.UrlBlock;
using Engine.Win.ipc.VPN;
using SharedDesktop;
using CyleRia.User;
using Utilizr;
using Utilizr.Async;
using Engine.Win;
using Engine.Win.ContextMenu;
using Engine.Win.UrlBlock;
using Engine.Win.wsc;
using Utilizr.Info;
using Utilizr.IPC;
using Utilizr.Logging;
using Utilizr.Windows;
using StringTables;
using DllNotFoundException = System.DllNotFoundException;

namespace SecurityService
{
    static class Program
    {
        internal const string SERVICE_NAME = "SecurityService";
        internal const string MONITOR_SERVICE_NAME = "SecurityServiceMonitor";
        /// <summary>
        /// Set once in Main from the arguments. It picks both the log file and which ServiceBase
        /// subclass runs.
        /// </summary>
        private static bool _isMonitorService;
        /// <summary>
        /// Set once in Main. When true, Install and Uninstall leave the main service alone and act
        /// only on the monitor registration.
        /// </summary>
        private static bool _installMonitorOnly;

        private static void Main(string[] args)
        {
            // Set before anything else reads AppInfo, including the log directory used just below.
            AppInfo.DirectoryRoot = AppInfoRoot.ProgramData;
            AppInfo.AppName = Loadable<Branding.Desktop.Config>.Instance.BrandName;

            _isMonitorService = args.Contains(StringTable.StringEntry1());
            _installMonitorOnly = args.Contains(StringTable.StringEntry2());

            string logFile = Path.Combine(AppInfo.LogDirectory, StringTable.StringEntry3());
            // The monitor process writes to its own log file, so the two services' logs stay
            // apart.
            if (_isMonitorService) logFile = Path.Combine(AppInfo.LogDirectory, StringTable.StringEntry4());
            Log.BasicConfigure(logFile, StringTable.StringEntry5(), null, LoggingLevel.Info, null, true);

            Log.Info(StringTable.StringEntry6(), StringTable.StringEntry7(), string.Join(StringTable.StringEntry8(), args));

            // Protocols are OR-ed into the existing flags rather than replacing them. Windows 8
            // and later gains TLS 1.1 and 1.2, Windows 7 gains only Tls, and older systems keep
            // the defaults.
            if (Platform.IsWin8AndHigher)
            {
                System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11;
            }
            else if (Platform.IsWin7OrHigher)
            {
                System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls;
            }

            // Install, uninstall and console-run arguments are checked in that order, and each
            // branch returns. If several are present, only the first match runs, and the flags
            // further down apply only to a normal service start.
            if (args.Contains(StringTable.StringEntry9()))
            {
                PerformInstallCommand();
                return;
            }
            else if (args.Contains(StringTable.StringEntry10()))
            {
                // With the extra argument, Uninstall acts as for a reinstall: it deletes the
                // registrations but skips the registry, driver, licence and context-menu cleanup.
                Uninstall(args.Contains(StringTable.StringEntry11()));
                return;
            }
            else if (args.Contains(StringTable.StringEntry12()))
            {
                PerformRunCommand();
                return;
            }

            if (args.Contains(StringTable.StringEntry13()))
                SecurityService.ShouldForceNoClientDelay = true;
            if (args.Contains(StringTable.StringEntry14()))
                SecurityService.OpenAppInForeground = true;

            AppContext.SetSwitch(StringTable.StringEntry15(), false);

            Log.Info(StringTable.StringEntry6(), StringTable.StringEntry16());
            try
            {
                ServiceBase service;
                // Each process runs only one of the two service classes. The monitor registration
                // is the same executable with an extra argument appended to its path.
                if (_isMonitorService)
                    service = new SecurityServiceMonitor();
                else
                    service = new SecurityService();

                // Run blocks until the service stops. Any exception is only logged, and Main then
                // returns.
                System.ServiceProcess.ServiceBase.Run(new ServiceBase[] { service });
            }
            catch (Exception ex)
            {
                Log.Exception(StringTable.StringEntry6(), ex);
            }
        }

        private static void PerformInstallCommand()
        {
            // Any existing registration is first removed as a reinstall, with failures ignored so
            // that Install always runs. An Install failure is logged, printed and rethrown.
            try { Uninstall(true); } catch (Exception) {}
            try { Install(); }
            catch (Exception ex)
            {
                Log.Exception(StringTable.StringEntry18(), ex);
                Console.WriteLine(ex);
                throw;
            }
        }

        private static void PerformRunCommand()
        {
            // Hosts the IPC servers inside this console process and blocks until Ctrl+C is
            // pressed.
            Log.Info(StringTable.StringEntry6(), StringTable.StringEntry19());
            Console.WriteLine(StringTable.StringEntry20());

            AppCenterHelper.Initialise();

            try
            {
                // A reboot lock makes this block throw into the catch below. That catch only
                // prints the error, so startup continues without the driver step.
                if (RebootUtil.RebootLockExists())
                    throw new DriverRebootRequiredException(StringTable.StringEntry21());

                // The on-access driver is installed when either the stored DriverState or the
                // service check reports it missing.
                if (!Loadable<DriverState>.Instance.OnAccessDriverInstalled || !DriverInstaller.IsDriverServiceInstalled())
                    DriverInstaller.InstallOADriver();
            }
            catch (Exception ex) { Console.WriteLine(ex); }

            ContextMenuHelper.CreateContextMenus();

            AppState.SetLanguage();

            Console.WriteLine(StringTable.StringEntry22());

            SecurityService.ValidatePermissions();

            // These six servers start without a guard, so an exception from any of them ends the
            // run. Only the URL blocker below is wrapped.
            SingletonServiceHelper<SSAppService, ISSAppService, ISSAppServiceCallbacks>.StartServer(StringTable.StringEntry23());
            SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.StartServer(StringTable.StringEntry24());
            SingletonServiceHelper<ApplicationsService, IApplicationsService, IApplicationsServiceCallbacks>.StartServer(StringTable.StringEntry25());
            SingletonServiceHelper<JunkShredderService, IJunkShredderService, IJunkShredderServiceCallbacks>.StartServer(StringTable.StringEntry26());
            SingletonServiceHelper<StartupProgramsService, IStartupProgramService, IStartupProgramServiceCallbacks>.StartServer(StringTable.StringEntry27());
            SingletonServiceHelper<VpnService, IVpnService, IVpnServiceCallbacks>.StartServer(StringTable.StringEntry28());

            try
            {
                // A failure here arrives as TargetInvocationException. A repair update is
                // requested only if the inner cause is a DllNotFoundException whose lower-cased
                // message contains the listed text, and only when Updates reports the last repair
                // is at least 24 hours old.
                SingletonServiceHelper<UrlBlockerService, IUrlBlockerService, IUrlBlockerServiceCallbacks>.StartServer(StringTable.StringEntry29());
            }
            catch (TargetInvocationException ex)
            {
                Log.Exception(ex);
                if (ex?.InnerException is DllNotFoundException exc)
                {
                    Log.Exception(exc, StringTable.StringEntry30());
                    if (exc.Message.ToLowerInvariant().Contains(StringTable.StringEntry31()))
                    {
                        if (Loadable<Updates>.Instance.LastRepairUpdateAtLeast24HoursOld)
                            SingletonServiceHelper<SSAppService, ISSAppService, ISSAppServiceCallbacks>.Instance.Wrapper().CheckForUpdates(StringTable.StringEntry32(), false, true);
                        else
                            Log.Info(StringTable.StringEntry33());
                    }
                }
            }

            // SDK setup runs off the startup thread. Real-time scanning is requested only when all
            // three hold: the account is active paid or trial, the device is licensed, and
            // autostart is on. For example, a licensed device with autostart off passes false.
            if (AviraSDK.IsSDKInstalled)
            {
                AsyncHelper.BeginExecute(() =>
                {
                    try
                    {
                        var licensed = Loadable<Account>.Instance.IsActivePaidOrTrial && Loadable<Account>.Instance.DeviceIsLicenced && Loadable<Settings>.Instance.AutostartRealtimeScanner;
                        SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.Instance.Wrapper().InitializeAntivirusSDK(licensed);

                        System.Console.WriteLine(string.Format(StringTable.StringEntry126(), Loadable<Account>.Instance.IsFreeScanTrial, Loadable<Settings>.Instance.AutostartRealtimeScanner));
                        // Runs in the same task after initialisation, so it always sees the state
                        // that initialisation produced.
                        SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.Instance.Wrapper().UpdateWscState();
                    }
                    catch (Exception ex) { Log.Exception(ex); }
                });
            }

            if (WebshieldSettingHelper.EnableWebshield)
            {
                // Enabling happens on a background task and calls the URL blocker instance whose
                // start was attempted above.
                AsyncHelper.BeginExecute(() => { SingletonServiceHelper<UrlBlockerService, IUrlBlockerService, IUrlBlockerServiceCallbacks>.Instance.Wrapper().Enable(); });
            }

            // Loops forever. Each signal of the tester event triggers a recomputation of the
            // update timer interval, and exceptions are logged before the loop waits again.
            AsyncHelper.BeginExecute(() =>
            {
                while (true)
                {
                    try
                    {
                        ServiceMutex.TesterInvalidateService.SafeWaitOne(Timeout.Infinite);
                        SingletonServiceHelper<SSAppService, ISSAppService, ISSAppServiceCallbacks>.Instance.InvalidateUpdateTimerInterval();
                    }
                    catch (Exception ex) { Log.Exception(StringTable.StringEntry127(), ex); }
                }
            }, null, false);

            // Signalled only after every server has been started and the background tasks queued.
            ServiceMutex.ServiceRunning.Set();

            System.Console.WriteLine(StringTable.StringEntry34());
            var wait = new ManualResetEvent(false);
            // The handler sets the event so the wait below can end. Cancel is left false, so the
            // runtime's default Ctrl+C termination still follows.
            Console.CancelKeyPress += delegate (object sender, ConsoleCancelEventArgs eventArgs) 
            { 
                wait.Set();
            };

            wait.WaitOne();
        }

        /// <summary>
        /// Builds a service-creation command from string-table entries, with binPath and
        /// displayName each wrapped between fixed entries. The ShellResult is returned to the
        /// caller, whose callers here ignore it.
        /// </summary>
        private static ShellResult ScCreate(string name, string binPath, string displayName)
        {
            return Shell.Exec(StringTable.StringEntry35(),
                new[] { StringTable.StringEntry36(), name, StringTable.StringEntry37(), StringTable.StringEntry38() + binPath + StringTable.StringEntry39(), StringTable.StringEntry40() + displayName + StringTable.StringEntry39(), StringTable.StringEntry41(), StringTable.StringEntry42() });
        }
        /// <summary>
        /// Deletes the named registration through the same command that ScCreate uses.
        /// </summary>
        private static ShellResult ScDelete(string name)
        {
            return Shell.Exec(StringTable.StringEntry35(), new[] { StringTable.StringEntry43(), name });
        }

        private static void InstallMainService()
        {
            // The registration uses the full path of the running executable, so the service points
            // to wherever it was installed from.
            string path = Process.GetCurrentProcess().MainModule.FileName;
            path = Path.GetFullPath(path);

            ScCreate(StringTable.StringEntry44(), path, StringTable.StringEntry45());
        }

        private static void InstallMonitorService()
        {
            string path = Process.GetCurrentProcess().MainModule.FileName;
            path = Path.GetFullPath(path);

            // Registers the same executable again as the monitor, with an extra argument appended
            // to the path.
            ScCreate(StringTable.StringEntry46(), path + StringTable.StringEntry47(), StringTable.StringEntry48());
        }

        private static void Install()
        {
            // Existing registrations are kept rather than recreated, but the ACL is reapplied on
            // every install. With _installMonitorOnly set, only the monitor is touched.
            if (!_installMonitorOnly && !IsInstalled(StringTable.StringEntry44()))
                InstallMainService();
            if (!_installMonitorOnly)
                SetServiceACL(StringTable.StringEntry44());
            if (!IsInstalled(StringTable.StringEntry46()))
                InstallMonitorService();
            SetServiceACL(StringTable.StringEntry46());
        }

        private static void Uninstall(bool forInstall = false)
        {
            // The monitor registration is removed in every case. When the main service is
            // included, it is handled first.
            if (!_installMonitorOnly)
            {
                UninstallMainService(forInstall);
                if (!forInstall)
                {
                    RemoveProtectedServiceRegKey();
                    RemoveAviraDriverKeys();
                }
            }

            UninstallMonitorService();
        }

        private static void RemoveProtectedServiceRegKey()
        {
            // Each key goes through TryRemoveRegKey, which tries the direct path and both registry
            // views.
            TryRemoveRegKey(StringTable.StringEntry49(), StringTable.StringEntry50());
            TryRemoveRegKey(StringTable.StringEntry49(), StringTable.StringEntry51());
        }

        private static void RemoveAviraDriverKeys()
        {
            TryRemoveRegKey(StringTable.StringEntry49(), StringTable.StringEntry52());
            TryRemoveRegKey(StringTable.StringEntry49(), StringTable.StringEntry53());
            TryRemoveRegKey(StringTable.StringEntry49(), StringTable.StringEntry54());
        }

        /// <summary>
        /// Tries three deletions independently, logging and ignoring each failure. First it deletes
        /// the combined path under HKLM, then the subkey opened through OpenSubKeyWow6432 with its
        /// last argument false, then true. Because DeleteSubKeyTree throws when a key is absent, a
        /// key that exists in only one view still logs exceptions for the others.
        /// </summary>
        private static void TryRemoveRegKey(string keyParent, string keyName)
        {
            Log.Info(StringTable.StringEntry55() + keyName + StringTable.StringEntry56());

            try
            {
                Registry.LocalMachine.DeleteSubKeyTree(keyParent + StringTable.StringEntry57() + keyName);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            try
            {
                using (var regKey = RegistryWOW6432.OpenSubKeyWow6432(Registry.LocalMachine, keyParent, true, false))
                {
                    regKey.DeleteSubKeyTree(keyName);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            try
            {
                using (var regKey = RegistryWOW6432.OpenSubKeyWow6432(Registry.LocalMachine, keyParent, true, true))
                {
                    regKey.DeleteSubKeyTree(keyName);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        private static void UninstallMonitorService()
        {
            // Does nothing if the monitor is not registered. The stop waits up to 30 seconds, and
            // deletion is attempted even if stopping fails.
            if (!IsInstalled(StringTable.StringEntry46()))
                return;

            try
            {
                Utilizr.Windows.ServiceUtil.StopWindowsService(StringTable.StringEntry46(), TimeSpan.FromSeconds(30));
            }
            catch (Exception ex)
            {
               Log.Exception(ex);
            }

            try
            {
                ScDelete(StringTable.StringEntry46());
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        private static void UninstallMainService(bool forInstall = false)
        {
            if (IsInstalled(StringTable.StringEntry44()))
            {
                try
                {
                    // Stop and delete are separate tries, so deletion is attempted even if the
                    // 30-second stop fails.
                    Engine.Win.ServiceUtil.StopWindowsService(TimeSpan.FromSeconds(30));
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }

                try
                {
                    ScDelete(StringTable.StringEntry44());
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
            }
            // A reinstall stops here, leaving the licence file, drivers, URL blocker, kill switch
            // and context menus in place.
            if (forInstall)
                return;

            try
            {
                // Each cleanup group has its own try, so one failing group does not stop the
                // others. Within a group, a throw skips the later calls: a failed driver
                // uninstall, for example, leaves the uninstalled flags unset.
                AviraSDK.UpdateAviraLicenceFile(true, true);
                WSCHelper.Uninstall();
            }
            catch (Exception ex) { Log.Exception(ex); }

            try
            {
                bool fileExists;
                DriverInstaller.UninstallOADriver(out fileExists);
                RebootUtil.SetDriverUninstalledFlags();
            }
            catch (Exception ex) { Log.Exception(ex); }

            try
            {
                Engine.Win.UrlBlock.DriverManager.Uninstall();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            try
            {
                // Disengages the kill switch identified by the brand display name.
                new Utilizr.VPN.Killswitch(Loadable<Branding.Desktop.Config>.Instance.BrandDisplayName).Disengage();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            // This call sits outside any try, so its exception reaches the caller.
            ContextMenuHelper.RemoveContextMenus();
        }

        /// <summary>
        /// Runs a helper from a subfolder of the app directory, passing the service name wrapped in
        /// string-table entries. The result is not checked.
        /// </summary>
        private static void SetServiceACL(string serviceName)
        {
            Shell.Exec(Path.Combine(Path.Combine(AppInfo.AppDirectory, StringTable.StringEntry58()), StringTable.StringEntry59()), new[]
            {
                StringTable.StringEntry60(),
                StringTable.StringEntry39() + serviceName + StringTable.StringEntry39(),
                StringTable.StringEntry61()
            });
        }

        private static bool IsInstalled(string serviceName)
        {
            // Compares exactly and case-sensitively against every service known to the local
            // Service Control Manager.
            return ServiceController.GetServices().Any(serviceController => serviceController.ServiceName == serviceName);
        }
    }
}
