using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Avira.SavapiNET;
using Utilizr;
using Utilizr.Conversion;
using Utilizr.Info;
using Utilizr.Logging;

namespace AviraLib
{
    public partial class DefinitionsUpdater
    {
        public const string UPDATE_BASE_URL_CDN = "https://definition.updates.example";
        public const string UPDATE_BASE_URL = "https://definition.updates.example";
        private const string _logCat = "SAVAPI-definitions-update";
        public static string UpdaterName
        {
            get
            {
                return "avupdate.exe";
            }
        }

        public static long LastUpdatedUtc => Loadable<AntivirusConfig>.Instance.DefinitionsUpdatedUtc;

        public ManualResetEvent UpdatingDone { get; private set; }

        public event EventHandler<UpdateFinishedEventArgs>? DefinitionsUpdated;

        public DefinitionsUpdater()
        {
            // Starts signalled so waiting before any update returns at once.
            UpdatingDone = new ManualResetEvent(true);
        }

        public void UpdateDefinitions()
        {
            // The updater is checked for an Avira signature before it is run; on XP or lower the
            // check is skipped and always passes.
            var updaterPath = Path.Combine(Savapi.SavapiSdkBinPath, UpdaterName);
            if (!IsAviraSignedFile(updaterPath))
            {
                throw new InvalidProgramException("Updater path potentially compromised");
            }   
            
            // The last recorded update time goes to the updater as a Unix timestamp, so it is 0
            // until one update has succeeded.
            string[] args = { 
                UpdateBaseURLParameter,
                $"-utc:{LastUpdatedUtc}", 
                "-debug", 
                "-silent", 
                $"-path:\"{Path.Combine(Savapi.SavapiSdkBinPath, "engine", "defs") }\"" };
            UpdateDefinitions(updaterPath, string.Join(" ", args));
        }

        private bool DownloadMasterIDX()
        { 
            return true;
        }


        public void UpdateDefinitions(string programPath, string parameters)
        {
            // Reset before the process starts so anyone waiting on UpdatingDone blocks until the
            // finish handler has run.
            UpdatingDone.Reset();
            Process? updateProcess = Process.Start(new ProcessStartInfo { FileName = programPath, Arguments = " " + parameters, WindowStyle = ProcessWindowStyle.Hidden, WorkingDirectory = Savapi.SavapiSdkBinPath, CreateNoWindow = true });
            if (updateProcess == null)
                throw new Exception("Unable to start update process: " + programPath + " " + parameters);

            // A process that exits before the handler is attached is handled here directly.
            if (updateProcess.HasExited)
            {
                try
                {
                    HandleUpdateFinished(updateProcess);
                }
                catch (Exception ex)
                {
                    Log.Exception(_logCat, ex);
                }

                updateProcess.Dispose();
                UpdatingDone.Set();
                return;
            }

            // Runs on a thread-pool thread; UpdatingDone is set even when handling throws, so
            // waiters are never left blocked.
            updateProcess.Exited += (object sender, EventArgs args) =>
            {
                try
                {
                    HandleUpdateFinished(sender as Process);
                }
                catch (Exception ex)
                {
                    Log.Exception(_logCat, ex);
                }

                updateProcess.Dispose();
                UpdatingDone.Set();
            };

            // Set once Exited is subscribed, so a process that exited after the check above still
            // raises it.
            updateProcess.EnableRaisingEvents = true;
        }

        private void HandleUpdateFinished(Process? updateProcess)
        {

            // -1 on errors (at least some anyway); the details are in avupdate.log next to the updater.
            if (updateProcess.ExitCode == -1)
            {
                string message = "Updater failed with -1 exitcode." + Environment.NewLine;
                try
                {
                    string updaterLogPath = Path.Combine(Path.GetDirectoryName(updateProcess.StartInfo.FileName), "avupdate.log");
                    if (File.Exists(updaterLogPath))
                    {
                        string updaterLog = File.ReadAllText(updaterLogPath);
                        message += Environment.NewLine + "avupdate.log contents" + Environment.NewLine + updaterLog;
                    }
                    else
                    {
                        message += "Log file '" + updaterLogPath + "' doesn't exist";
                    }
                }
                catch (Exception ex)
                {
                    message += "Error getting avupdate log: " + ex.Message;
                    Log.Exception(_logCat, ex, message);
                }
                Log.Error(_logCat, message);

            }

            // Any exit code is cast, so values with no matching UpdateResult member still pass
            // through to the event.
            UpdateResult result = (UpdateResult)updateProcess.ExitCode;

            // The timestamp is only advanced when the updater reports success or nothing to
            // update, so a failed run is retried from the same point.
            if(result == UpdateResult.Success || result == UpdateResult.NothingUpdated)
            {
                Loadable<AntivirusConfig>.Instance.DefinitionsUpdatedUtc = DateTime.UtcNow.ToUnixTimestamp();
                Loadable<AntivirusConfig>.SaveInstance();
            }
            OnDefinitionsUpdated(new UpdateFinishedEventArgs(result));
        }

        private static bool IsAviraSignedFile(string filePath)
        {
            if (Platform.IsXPOrLower)
            {
                return true;
            }

            try
            {
                var certificate = X509Certificate.CreateFromSignedFile(filePath);
                // Matches the signer by substring of the certificate subject; a file with no
                // readable signature counts as unsigned.
                return certificate.Subject.Contains(DriverNames.AVIRA);
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected virtual void OnDefinitionsUpdated(UpdateFinishedEventArgs args)
        {
            DefinitionsUpdated?.Invoke(this, args);
        }
    }
}
