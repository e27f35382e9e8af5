using System;
using System.IO;
using System.Linq;
using System.Text;
using Utilizr;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Windows;

namespace AviraLib
{
    public static class DriverInstaller
    {
        private static readonly string _amsUtil = Path.Combine(AppInfo.AppDirectory, "driver", "amssetup.exe");
        private static readonly string _amsSetupLog = Path.Combine(AppInfo.AppDirectory, "driver", "amssetup.log");

        /// <summary>
        /// Only one retry, and only for errors other than a conflict; a conflict is rethrown so the
        /// user can be told.
        /// </summary>
        public static void InstallOADriverWithRetry()
        {
            try
            {
                InstallOADriver();
            }
            catch (DriverConflictException dex)
            {
                Log.Exception("driverinstall", dex);
                Log.Info("driverinstall", "Failed to install Driver, we will let the user know.");
                throw;
            }
            catch (Exception ex)
            {
                Log.Exception("driverinstall", ex);
                Log.Info("driverinstall", "Failed to install Driver, we will just retry again. May be users system was busy.");
                // A second failure propagates to the caller.
                InstallOADriver();
            }
        }

        public static void InstallOADriver()
        {
            // Conflicts are checked before anything is installed so a conflicting system is left
            // untouched.
            if (IntelRapidStorageDriverCheck.HasConflictingDriver(out string intelDriverPath))
            {
                Log.Info($"driver install failed due to detected intel rapid storage driver at path '{intelDriverPath}', requesting user show intel rapid storage console and turn off fast boot setting.");
                throw new DriverConflictException(DriverNames.INTEL);
            }

            if (ConflictingAntivirusCheck.HasAviraInstall(out string aviraInstallDir))
            {
                Log.Info($"driver install failed due to detected avira install installed at path '{aviraInstallDir}', requesting user uninstall it.");
                throw new DriverConflictException(DriverNames.AVIRA);
            }

            // The installer only runs when the services or driver files are missing or differ from
            // the shipped copies.
            if (!IsDriverServiceInstalled())
            {
                Log.Info("driverinstall", "Starting driver install via amssetup.exe");

                // amssetup.log will tell us the source of a failure
                ShellResult result = Shell.Exec(_amsUtil, "/install /quiet");
                Log.Info("driverinstall", result.ErrorOutput + Environment.NewLine + result.Output);

                // An "service already exists" message counts as success even with a non-zero exit
                // code.
                if (result.ExitCode != 0 && !(result.Output + result.ErrorOutput).ToLowerInvariant().Contains("service already exists"))
                    throw new DriverInstallationException($"Amssetup.exe returned exit code: {result.ExitCode}", result.ExitCode);

                Log.Info("driverinstall", "Driver install successful, driver doesn't work till start");
            }

            // Both flags are saved even when the install was skipped because the driver was
            // already present.
            Loadable<DriverState>.Instance.ForcedUpdateCompleteV6 = true;
            Loadable<DriverState>.Instance.OnAccessDriverInstalled = true;
            Loadable<DriverState>.SaveInstance();
        }

        public static void UninstallOADriver(out bool requiresReboot)
        {
            requiresReboot = false;
            try
            {
                // If the driver was installed before uninstalling, a reboot is reported as needed.
                requiresReboot = IsDriverServiceInstalled();
            }
            catch (Exception ex)
            { 
                // this isn't critical, just attempt the uninstall, we need reboot is just so that user remember to reboot
                Log.Exception(ex);
            }

            Log.Info("driverinstall", "starting uninstall");
            // The exit code is only logged; a failed uninstall does not throw.
            ShellResult result = Shell.Exec(_amsUtil, "/dosetup /quiet", "/uninstall /quiet");
            Log.Info("driverinstall", result.ErrorOutput + Environment.NewLine + result.Output);

            Log.Info("driverinstall", $"exit code: {result.ExitCode}");
        }

        

        public static bool RequiresDriverUpgrade()
        {
            // Reloaded so a state file changed by another process is seen.
            Loadable<DriverState>.ReloadInstance();

            // Installed drivers that have never been through the forced update need upgrading.
            if (IsDriverServiceInstalled() && !Loadable<DriverState>.Instance.ForcedUpdateCompleteV6)
            {
                return true;
            }
            return false;
        }



        public static bool IsDriverServiceInstalled()
        {
            ShellResult filterQuery = Shell.Exec("SC.exe", "query", DriverNames.BDFILTER);
            // The service name must appear in the SC output as well as a zero exit code.
            bool serviceInstalled = filterQuery.Output.Split('\n').Any(i => i.Contains(DriverNames.BDFILTER));
            Log.Info("driverinstall", $"{DriverNames.BDFILTER} returned {serviceInstalled}");
            Console.WriteLine($"{DriverNames.BDFILTER} returned {serviceInstalled}");

            if (filterQuery.ExitCode != 0 || !serviceInstalled)
            {
                return false;
            }

            ShellResult llpoQuery = Shell.Exec("SC.exe", "query", DriverNames.BDFILTER_LLPO);
            bool llpoServiceInstalled = llpoQuery.Output.Split('\n').Any(i => i.Contains(DriverNames.BDFILTER_LLPO));
            Log.Info("driverinstall", $"{DriverNames.BDFILTER_LLPO} returned {llpoServiceInstalled}");
            Console.WriteLine($"{DriverNames.BDFILTER_LLPO} returned {llpoServiceInstalled}");

            if (llpoQuery.ExitCode != 0 || !llpoServiceInstalled)
            {
                return false;
            }

            string windowsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            // Falls back to the default Windows folder if the lookup returns nothing.
            windowsFolder = string.IsNullOrEmpty(windowsFolder) ? @"C:\Windows" : windowsFolder;

            try
            {
                string[] drivers = { DriverNames.BDFILTER, DriverNames.BDFILTER_LLPO };
                var systemDriverDir = Platform.IsWin8AndHigher ? "drivers" : "system32\\DRIVERS";
                var arch = Platform.Is64BitOS ? "x64" : "x86";
                var driverStoreDir = Path.Combine(windowsFolder, "system32", @"DriverStore\FileRepository");
                foreach (var driver in drivers)
                {
                    // Redirection is turned off so a 32-bit process reads the real system32 and
                    // not SysWOW64.
                    using var disableRedir = new DisableRedirectionFS();

                    string installedDriverFilePath = Path.Combine(driverStoreDir,  driver + ".sys");

                    // A driver file that cannot be found is skipped, so it does not count against
                    // the installation.
                    if (!File.Exists(installedDriverFilePath))
                    {
                        Log.Info("driverinstall", $"{driver} driver is required to be reinstalled. Just in case we can't locate the driver at this location {installedDriverFilePath}");
                        continue;
                    }

                    string installedMd5 = Utilizr.Crypto.Hash.MD5(File.ReadAllBytes(installedDriverFilePath));
                    string fileInProgDir = Path.Combine(AppInfo.AppDirectory, @"driver\drivers", arch, systemDriverDir, driver + ".sys");
                    string  expectedMd5 = Utilizr.Crypto.Hash.MD5(File.ReadAllBytes(fileInProgDir));
                    Log.Info("driverinstall", $"Installed driver md5 = {installedMd5}, tgt md5 = {expectedMd5}");

                    // Any hash difference from the shipped driver means the driver needs
                    // reinstalling.
                    if (installedMd5 != expectedMd5)
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "something went wrong trying to get file version of driver files.");
            }
            return true;
        }

        public static string CollectAmsSetupLogContent()
        {
            try
            {
                // amssetup.log is read as UTF-16; an unreadable or missing log yields an empty
                // string.
                return File.ReadAllText(_amsSetupLog, Encoding.Unicode);
            }
            catch(Exception)
            {
            }
            return string.Empty;
        }
    }

    public class DriverInstallationException : Exception
    {
        public int ErrorCode { get; set; }

        public DriverInstallationException(string message, int errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }
    }

    public class DriverConflictException : Exception
    {
        public string Software { get; set; }

        public DriverConflictException(string software) : this(software, string.Format("Could not install driver, please check no other virus scanner or kernel API software is installed: {0}", software)) { }

        public DriverConflictException(string software, string message) : base(message)
        {
            Software = software;
        }
    }
}
