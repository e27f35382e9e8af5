/*
 * Starts the branded desktop app in the logged-in user's session from the service side. LaunchApp
 * builds the command line and returns early if the app is already running from the expected path.
 * It then waits for explorer, and RunAsUser starts the process with explorer's token and
 * environment. LaunchAppAsync runs the same work in the background and discards its result.
 */
using System;
using System.Linq;
using System.Threading;
using Utilizr;
using Utilizr.Async;
using Utilizr.Hardware;
using Utilizr.Logging;
using Utilizr.Windows;
using Branding.Desktop;
using System.IO;
using Utilizr.Info;
using System.Diagnostics;
using ho;

namespace Engine.Win
{
    public static class ServiceSideAppLauncher
    {
        public static void LaunchAppAsync(bool forStartup = true, bool forPostUpdate = false, bool hideForPaid = true)
        {
            AsyncHelper.BeginExecute(
                () => LaunchApp(forStartup, forPostUpdate, hideForPaid)
            );
        }

        public static bool LaunchApp(bool forStartup = true, bool forPostUpdate = false, bool hideForPaid = true, bool retryOnNoProcess = false)
        {
            string appPath = Path.Combine(AppInfo.AppDirectory, Loadable<Config>.Instance.BrandName + Strings.SERVICE_LAUNCH_EXE);
            // The command line begins with the quoted executable path, and flags are appended in
            // the order startup, post-update, then hide.
            string exeArgs = Strings.SERVICE_LAUNCH_QUOTATION + appPath + Strings.SERVICE_LAUNCH_QUOTATION;

            if (forStartup)
            {
                exeArgs += Strings.SERVICE_LAUNCH_ARGSTARTUP;
            }
            if (forPostUpdate)
            {
                exeArgs += Strings.SERVICE_LAUNCH_ARGPOSTUPDATE;
            }
            if (hideForPaid)
            {
                try
                {
                    // The account is reloaded so the paid check reflects stored state; any failure
                    // simply leaves the hide flag off.
                    CyleRia.User.Account.ReloadInstance();
                    if (CyleRia.User.Account.Instance.IsPaid)
                    {
                        exeArgs += Strings.SERVICE_LAUNCH_ARGHIDELAUNCH;
                    }
                }
                catch (Exception)
                { }
            }

            Log.Info(Strings.SERVICE_LAUNCH_CHECKADRUNNING);
            // Matching on the full path avoids counting another executable with the same name.
            // Reading MainModule can throw for inaccessible processes, and those are logged and
            // treated as no match.
            if (Process.GetProcessesByName(Loadable<Config>.Instance.BrandName).Any(i => 
            {
                try
                {
                    return string.Equals(i.MainModule?.FileName, appPath, StringComparison.InvariantCultureIgnoreCase);
                }
                catch (Exception ex)
                {
                    Log.Exception(ex, Strings.LINE_INFO_FILE_NAME);
                }

                return false;
            }))
            {
                Log.Info(Strings.SERVICE_LAUNCH_CHECKADRUNNINGPROCEXIST);
                return true;
            }

            Log.Info($"{Strings.SERVICE_LAUNCH_LAUNCHINGWITHCMD}{exeArgs}{Strings.ENGINE_BACKSLASHDOT}");

            //wait for max 3 minutes for explorer (best we can do for waiting for the user to login - we can't react to their login)
            int retries = 0;
            // Each pass sleeps 10 seconds before checking again. The loop breaks once retries
            // exceeds 18, which happens after the 19th wait, about 190 seconds in total, unless
            // explorer appears earlier.
            bool explorerRunning = Process.GetProcessesByName(Strings.EXPLORER_PROCESS_NAME).Length != 0;
            while (!explorerRunning) //normal boot
            {
                try
                {
                    Thread.Sleep(10 * 1000); //check each 0.167 mins -> * 18 = 3 mins
                    retries++;
                    explorerRunning = Process.GetProcessesByName(Strings.EXPLORER_PROCESS_NAME).Length != 0;
                    if (retries > 18)
                    {
                        break;
                    }
                }
                catch (Exception)
                { retries++; }
            }

            // Logs whether explorer was found and whether the wait ran out.
            Log.Info(Strings.SERVICE_LAUNCH_INITIALEXPLORERCHECK, explorerRunning, retries > 18);

            bool launched = RunAsUser(exeArgs);

            int retriesForGuiLaunch = 1;
            // Runs only when retryOnNoProcess is set, with at most two further rounds
            // (retriesForGuiLaunch goes 1, 2, 3). Each round waits 5 seconds, resumes the first
            // app process if one exists, or else launches again; a failed launch ends the loop and
            // false is returned.
            while (launched && retriesForGuiLaunch < 3 && retryOnNoProcess)
            {
                Thread.Sleep(5 * 1000);
                var appProcesses = Process.GetProcessesByName(Loadable<Config>.Instance.BrandName);

                if (appProcesses.Length > 0)
                {
                    Win32.ResumeProcess(appProcesses[0]);
                    Log.Info(Strings.SERVICE_LAUNCH_CHECKWINDOWEFFECT);
                    break;
                }
                else
                {
                    Log.Info(Strings.SERVICE_LAUNCH_EXENOTYETLAUNCHED);
                }

                launched = RunAsUser(exeArgs);
                retriesForGuiLaunch++;
            }

            return launched;
        }

        /// <summary>
        /// Polls up to 60 times, one second apart, for an explorer process and returns false if
        /// none appears. The first explorer listed supplies the token and environment, and the
        /// launch does not wait for the new process to exit.
        /// </summary>
        private static bool RunAsUser(string cmd)
        {
            //retry explorer - 60 secs
            Process process = null;
            for (int i = 0; i < 60; i++)
            {
                process = Process.GetProcessesByName(Strings.EXPLORER_PROCESS_NAME).FirstOrDefault();
                if (process != null)
                {
                    break;
                }
                else
                {
                    Log.Info(Strings.SERVICE_LAUNCH_SECONDEXPLORERCHECK);
                    Sleeper.Sleep(1000);
                }
            }

            bool launched = false;
            if (process == null)
            {
                Log.Info(Strings.SERVICE_LAUNCH_SECONDEXPLORERCHECKNOTFOUND);
                return launched;
            }

            Log.Info(string.Format(Strings.SERVICE_LAUNCH_FOUNDEXPLORER, process.Id)); 

            //Get the users token by the target PorcessID
            var userToken = Security.DuplicateProcessToken((uint)process.Id);

            var envBlock = Processes.GetEnvironmentBlock(userToken);

            try
            {
                Log.Info(string.Format(Strings.SERVICE_LAUNCH_FOUNDEXPLORERUSER, userToken, envBlock));

                bool waitForExit = false;
                launched = Processes.LaunchProcessAsUser(cmd, userToken, envBlock, waitForExit);
                Log.Info(string.Format(Strings.SERVICE_LAUNCH_ISLAUNCHED, launched));
            }
            catch (Exception ex)
            {
                Log.Exception(Strings.SERVICE_LAUNCH_SERVICELAUNCHERR, ex, Strings.LINE_INFO_FILE_NAME);
            }

            return launched;
        }
    }
}
