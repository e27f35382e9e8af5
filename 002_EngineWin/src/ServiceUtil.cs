/*
 * Controls the Windows service named after the process. It checks whether the service is installed
 * and running, installs it by running its own executable when needed, starts and stops it with
 * ServiceController, and restarts it around a caller's action. ServiceRestarting acts as a gate:
 * RestartService resets it while the service stops and the action runs, and StartWindowsService
 * waits on it first, so other starts are held until the restart reaches its start phase.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using Utilizr;
using Utilizr.Logging;
using Utilizr.Windows;
using Utilizr.Info;
using System.Diagnostics;
using Branding.Desktop;
using Utilizr.Async;
using ho;
using Action = System.Action;

namespace Engine.Win
{
    public static class ServiceUtil
    {
        internal static readonly string ServiceName = Strings.PROCESS_NAME;
        /// <summary>
        /// Starts signalled, so starts are blocked only while a restart is in progress.
        /// </summary>
        public static ManualResetEvent ServiceRestarting = new ManualResetEvent(true);


        /// <summary>
        /// Scans every installed service for an exact, case-sensitive name match.
        /// </summary>
        private static bool IsInstalled()
        {
            foreach (ServiceController c in ServiceController.GetServices())
            {
                if (c.ServiceName == ServiceName)
                {
                    return true;
                }
            }

            return false;
        }

        public static bool IsRunning()
        {
            // The installed check comes first because reading Status for an unknown service name
            // throws.
            if (!IsInstalled())
                return false;

            if (GetServiceStatus() != ServiceControllerStatus.Running)
                return false;

            return true;
        }

        /// <summary>
        /// Opens and disposes a fresh controller on each call so the status is current; unlike
        /// IsRunning, it does not check installation first.
        /// </summary>
        private static ServiceControllerStatus GetServiceStatus()
        {
            using (ServiceController sc = new ServiceController(ServiceName))
                return sc.Status;
        }

        public static void StartWindowsService(bool forceInstall = false, bool forceNoClientDelay = false, bool openInSystemTrayOnly = true)
        {
            Log.Info(Strings.SERVICE_UTIL, Strings.SERVICE_MUTEX_WAITING);
            ServiceRestarting.WaitOne();

            Log.Info(Strings.SERVICE_UTIL, Strings.SERVICE_UTIL_CMD);

            // The same argument list goes to the install run below and to Start, so both see the
            // same flags.
            var args = new System.Collections.Generic.List<string>()
            {
                Strings.SERVICE_UTIL_FIRST 
            };

            if (forceNoClientDelay)
            {
                args.Add(Strings.SERVICE_UTIL_FORSTARTUPDELAY);
            }

            if (!openInSystemTrayOnly)
            {
                args.Add(Strings.SERVICE_UTIL_FORSYSTRAY);
            }

            // Installs when the service is missing or when forced, by running the service
            // executable with the arguments and a flag that is set when the current user lacks the
            // Administrators role.
            if (!IsInstalled() || forceInstall)
            {
                string exePath = Path.Combine(AppInfo.AppDirectory, ServiceName + Strings.SERVICE_LAUNCH_EXE);

                var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                var isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);

                var result = Shell.Exec(Strings.SERVICE_LAUNCH_QUOTATION + exePath + Strings.SERVICE_LAUNCH_QUOTATION, null, !isAdmin, args.ToArray());
                Log.Info(Strings.INIT_ENGINE_WINDOWS_SERVICE, string.Format(Strings.RESULT_CHECK_SHIELD_EXIT_CODE, result.ExitCode));
            }

            using (ServiceController sc = new ServiceController(ServiceName))
            {
                // Starts only when the service is not already running, then waits up to 120
                // seconds; on timeout ServiceController throws, and StartServiceWait catches that
                // and tries again.
                if (sc.Status != ServiceControllerStatus.Running)
                {
                    sc.Start(args.ToArray());
                    sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(120));
                }
            }
        }

        /// <summary>
        /// Sends Stop without checking the current state. Errors, such as stopping a service that
        /// is not running, are logged, and with no timeout the wait is unbounded.
        /// </summary>
        public static void StopWindowsService(TimeSpan? timeout = null)
        {
            try
            {
                if (!IsInstalled())
                    return;

                ServiceController sc = new ServiceController(ServiceName);

                sc.Stop();

                if (timeout != null)
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout.Value);
                else
                    sc.WaitForStatus(ServiceControllerStatus.Stopped);
            }
            catch (Exception ex)
            {
                Log.Exception(Strings.SERVICE_UTIL, ex, Strings.LINE_INFO_FILE_NAME);
            }
        }

        public static void StartServiceWait(bool forceNoClientDelay = false, bool openInSystemTrayOnly = true)
        {
            Log.Info(Strings.SERVICE_UTIL, Strings.SERVICE_UTIL_START);

            // Retries with no limit and a 500 ms pause until the status is Running. Errors inside
            // the body are logged and the loop continues, but status reads in the loop condition
            // are outside the try.
            while (GetServiceStatus() != ServiceControllerStatus.Running)
            {
                try
                {
                    Log.Info(Strings.SERVICE_UTIL, string.Format(Strings.SERVICE_UTIL_STARTALLINONE, GetServiceStatus()));
                    StartWindowsService(false, forceNoClientDelay, openInSystemTrayOnly);

                    if (GetServiceStatus() != ServiceControllerStatus.Running)
                    {
                        Sleeper.Sleep(500);
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(Strings.SERVICE_UTIL, ex, Strings.SERVICE_UTIL_WSTART);
                }
            }

            Log.Info(Strings.SERVICE_UTIL, string.Format(Strings.SERVICE_UTIL_STARTEXIT, GetServiceStatus()));
        }

        public static void StopServiceWait()
        {
            Log.Info(Strings.SERVICE_UTIL, Strings.SERVICE_UTIL_STOP);

            while (GetServiceStatus() != ServiceControllerStatus.Stopped)
            {
                try
                {
                    Log.Info(Strings.SERVICE_UTIL, string.Format(Strings.SERVICE_UTIL_STARTALLINONE, GetServiceStatus()));
                    // Waits 20 seconds for a normal stop, then kills the process if the service is
                    // still not stopped.
                    StopWindowsService(TimeSpan.FromSeconds(20));

                    if (GetServiceStatus() != ServiceControllerStatus.Stopped)
                    {
                        Log.Info(Strings.SERVICE_UTIL, string.Format(Strings.SERVICE_UTIL_WKILLALLINONE, GetServiceStatus()));
                        forceStopService();
                    }

                    if (GetServiceStatus() != ServiceControllerStatus.Stopped)
                    {
                        Sleeper.Sleep(500);
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(Strings.SERVICE_UTIL, ex, Strings.SERVICE_UTIL_WSTART);
                }
            }

            Log.Info(Strings.SERVICE_UTIL, string.Format(Strings.SERVICE_UTIL_STARTEXIT, GetServiceStatus()));
        }

        public static void RestartService(Action action, bool forceNoClientDelay = false, bool openInSystemTrayOnly = true)
        {
            // The gate is reset before stopping. In finally it is set again before
            // StartServiceWait, because StartWindowsService waits on it and the reverse order
            // would block. The restart runs even when the action throws, and that exception is
            // logged and rethrown afterwards.
            ServiceRestarting.Reset();
            try
            {
                Log.Info(Strings.SERVICE_UTIL, Strings.SERVICE_UTIL_STOP);
                StopServiceWait();
                try
                {
                    Log.Info(Strings.SERVICE_UTIL, Strings.SERVICE_UTIL_ATION);
                    action?.Invoke();
                }
                finally
                {
                    Log.Info(Strings.SERVICE_UTIL, Strings.SERVICE_UTIL_RSTART);
                    ServiceRestarting.Set();
                    StartServiceWait(forceNoClientDelay, openInSystemTrayOnly);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(Strings.SERVICE_UTIL, ex, Strings.LINE_INFO_FILE_NAME);
                throw;
            }
        }

        /// <summary>
        /// Kills only the first process whose name matches the service name.
        /// </summary>
        static void forceStopService()
        {
            var process = Process.GetProcessesByName(ServiceName).FirstOrDefault();
            if (process != null)
            {
                process.Kill();
            }
        }

        public static bool RunAsUser(string file, uint? pid = null)
        {
            // Without a pid, the first explorer process is used; finding none throws
            // ArgumentException to the caller, because this check sits outside the try. Launch
            // errors are logged and give false.
            if (pid == null)
            {
                //find explorer pid
                var explorer = Process.GetProcessesByName(Strings.EXPLORER_PROCESS_NAME).FirstOrDefault();

                if (explorer == null)
                    throw new ArgumentException(Strings.SERVICE_UTIL_NOTEXPLORER);

                pid = (uint)explorer.Id;
            }

            try
            {
                bool waitForExit = false;
                return Processes.LaunchAndWaitAsUser(file, pid.Value, waitForExit);
            }
            catch (Exception ex)
            {
                Log.Exception(Strings.SERVICE_UTIL_WRUN, ex, Strings.LINE_INFO_FILE_NAME);
                return false;
            }
        }
    }
}
