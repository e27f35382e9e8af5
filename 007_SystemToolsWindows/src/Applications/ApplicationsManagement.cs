using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using SystemToolsWindows.ProcessManagement;
using Utilizr.Async;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Windows;

namespace SystemToolsWindows.Applications
{
    /// <summary>
    /// Lists installed programs from the registry uninstall keys and runs their uninstallers on a
    /// background worker. Progress is reported through events.
    /// </summary>
    public class ApplicationsManagement
    {
        public static string LogCat => nameof(ApplicationsManagement);

        private const string UNINSTALL_KEY = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string LOCAL_MACHINE = @"HKEY_LOCAL_MACHINE\";
        private const string CURRENT_USER = @"HKEY_CURRENT_USER\";

        /// <summary>
        /// Both lists match as case-insensitive substrings of DisplayName. Whitelisted apps are
        /// never reported. Pseudo-whitelisted ones are reported but flagged, and skipped at
        /// uninstall.
        /// </summary>
        private readonly List<string> _whitelist = new List<string>();
        private readonly List<string> _pseudoWhitelist = new List<string>();
        private List<ApplicationsEventArgs> _programsToUninstall = new List<ApplicationsEventArgs>();
        private volatile bool _isBusy;
        private volatile bool _stopWork;

        public event EventHandler<ApplicationsEventArgs> ItemFound;
        public event EventHandler<ApplicationsEventArgs> ItemStartingUninstall;
        public event EventHandler<ApplicationsEventArgs> ItemUninstalled;
        public event EventHandler UninstallWorkerStarting;
        public event EventHandler UninstallWorkerCompleting;

        public bool IsBusy => _isBusy;

        public bool StopWork
        {
            get { return _stopWork; }
            set { _stopWork = value; }
        }

        public void WhitelistApp(IEnumerable<string> names)
        {
            _whitelist.AddRange(names);
        }

        public void PsuedoWhitelistApp(IEnumerable<string> names)
        {
            _pseudoWhitelist.AddRange(names);
        }

        public void StartScanning(string userSID, AsyncCallback callback)
        {
            // Reset here so a stop request from an earlier scan does not end this one at once.
            _stopWork = false;
            _isBusy = true;
            AsyncHelper.BeginExecute(() =>
            {
                try
                {
                    Scan(userSID);
                }
                finally
                {
                    // Cleared in finally so IsBusy drops even if the scan throws.
                    _isBusy = false;
                }
            }, callback);
        }

        public void SetProgramsToUninstall(List<ApplicationsEventArgs> applications, AsyncCallback callback)
        {
            // Copied so later changes to the caller's list do not touch the running uninstall.
            // Null gives a run that only raises the start and complete events.
            var programs = applications?.ToList() ?? new List<ApplicationsEventArgs>();
            // GetProgramsToUninstall returns this same list, and its items are updated in place as
            // each uninstaller runs.
            _programsToUninstall = programs;
            AsyncHelper.BeginExecute(() => Uninstall(programs), callback);
        }

        public IEnumerable<ApplicationsEventArgs> GetProgramsToUninstall()
        {
            return _programsToUninstall;
        }

        /// <summary>
        /// The Send methods raise the same events as the worker, for a caller that drives
        /// uninstalls itself.
        /// </summary>
        public void SendUninstallWorkerStarting()
        {
            OnUninstallWorkerStarting();
        }

        public void SendItemStartingUninstall(ApplicationsEventArgs application)
        {
            OnItemStartingUninstall(application);
        }

        public void SendItemUninstalled(ApplicationsEventArgs application)
        {
            OnItemUninstalled(application);
        }

        public void SendUninstallWorkerCompleting()
        {
            OnUninstallWorkerCompleting();
        }

        private void Scan(string userSID)
        {
            // Duplicates across hives and views are dropped by ApplicationsEventArgs equality.
            var found = new HashSet<ApplicationsEventArgs>();
            // On 64-bit Windows both the 64-bit and 32-bit registry views are read. A 32-bit OS
            // has only one view.
            bool[] views = Platform.Is64BitOS ? new[] { false, true } : new[] { true };

            foreach (string root in new[] { LOCAL_MACHINE, CURRENT_USER })
            {
                foreach (bool use32BitView in views)
                {
                    string path = root + UNINSTALL_KEY;
                    try
                    {
                        using (RegistryKey uninstallKey = RegistryHelper.GetKeyFromPath(path, use32BitView, userSID, false))
                        {
                            // A missing key is skipped. The continue still disposes the
                            // null-checked using block.
                            if (uninstallKey == null)
                                continue;

                            foreach (string subKeyName in uninstallKey.GetSubKeyNames())
                            {
                                // Checked for every entry, and a stop ends the whole scan, not
                                // just the current key.
                                if (_stopWork)
                                    return;

                                var application = ReadApplication(uninstallKey, subKeyName, path, use32BitView);
                                if (application == null || IsListed(_whitelist, application) || !found.Add(application))
                                    continue;

                                application.IsWhitelisted = IsListed(_pseudoWhitelist, application);
                                OnItemFound(application);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure on one hive or view is logged, and the scan moves on to the
                        // next.
                        Log.Exception(LogCat, e, "Cannot read {0}", path);
                    }
                }
            }
        }

        private static ApplicationsEventArgs ReadApplication(RegistryKey uninstallKey, string subKeyName, string path, bool use32BitView)
        {
            using (RegistryKey key = uninstallKey.OpenSubKey(subKeyName, false))
            {
                if (key == null)
                    return null;

                var application = new ApplicationsEventArgs(
                    key.GetValue("DisplayName") as string,
                    key.GetValue("DisplayVersion") as string,
                    key.GetValue("Publisher") as string,
                    key.GetValue("UninstallString") as string,
                    key.GetValue("QuietUninstallString") as string);

                // Entries with no name or no uninstall command, or marked SystemComponent, are
                // hidden. Equals against a boxed int matches only a DWORD 1, not a string "1".
                if (string.IsNullOrEmpty(application.DisplayName) || string.IsNullOrEmpty(application.UninstallString) ||
                    Equals(key.GetValue("SystemComponent"), 1))
                    return null;

                application.IconPath = key.GetValue("DisplayIcon") as string;
                // The full path keeps the HKEY_ root prefix so the entry can be found again in the
                // same view.
                application.RegistryPath = path + @"\" + subKeyName;
                application.Use32BitRegView = use32BitView;
                return application;
            }
        }

        private static bool IsListed(List<string> names, ApplicationsEventArgs application)
        {
            // This is a substring match, so a listed name also covers every program whose name
            // contains it.
            return application.DisplayName != null &&
                names.Any(n => application.DisplayName.IndexOf(n, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private void Uninstall(List<ApplicationsEventArgs> programs)
        {
            OnUninstallWorkerStarting();

            int successful = 0;
            for (int i = 0; i < programs.Count; i++)
            {
                var application = programs[i];
                // Checked again at uninstall time, so a whitelisted entry passed in by the caller
                // is never run.
                if (application.IsWhitelisted || IsListed(_whitelist, application) || IsListed(_pseudoWhitelist, application))
                {
                    Log.Info(LogCat, "Not uninstalling whitelisted {0}", application.DisplayName);
                    continue;
                }

                // Steps count every entry, skipped ones included, so CurrentStep can jump and may
                // never reach OverallSteps.
                application.CurrentStep = i + 1;
                application.OverallSteps = programs.Count;
                application.IsPendingUninstall = true;
                OnItemStartingUninstall(application);

                application.HasUninstalledSuccessfully = RunUninstaller(application);
                if (application.HasUninstalledSuccessfully)
                    successful++;

                // The running count of successes so far goes out with each finished item.
                application.SuccessfullSteps = successful;
                application.IsPendingUninstall = false;
                OnItemUninstalled(application);
            }

            OnUninstallWorkerCompleting();
        }

        private static bool RunUninstaller(ApplicationsEventArgs application)
        {
            try
            {
                string command = application.GenerateUninstallCommand(out string targetExe, out string targetArgs);
                // When the command was not split into exe and arguments, the whole command string
                // is run as the executable.
                if (string.IsNullOrEmpty(targetExe))
                    targetExe = command;

                int exitCode = ProcessRunner.StartAndWait(targetExe, targetArgs);
                Log.Info(LogCat, "Uninstaller of {0} exited with {1}", application.DisplayName, exitCode);
                // Only exit code 0 counts as success. An exception counts as failure and does not
                // stop the remaining uninstalls.
                return exitCode == 0;
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e, "Cannot run the uninstaller of {0}", application.DisplayName);
                return false;
            }
        }

        /// <summary>
        /// Events fire on the worker thread, not on the caller's thread.
        /// </summary>
        protected virtual void OnItemFound(ApplicationsEventArgs application)
        {
            ItemFound?.Invoke(this, application);
        }

        protected virtual void OnItemStartingUninstall(ApplicationsEventArgs application)
        {
            ItemStartingUninstall?.Invoke(this, application);
        }

        protected virtual void OnItemUninstalled(ApplicationsEventArgs application)
        {
            ItemUninstalled?.Invoke(this, application);
        }

        protected virtual void OnUninstallWorkerStarting()
        {
            UninstallWorkerStarting?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnUninstallWorkerCompleting()
        {
            UninstallWorkerCompleting?.Invoke(this, EventArgs.Empty);
        }
    }
}
