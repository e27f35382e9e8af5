using System.IO;
using Utilizr.Info;

namespace SharedDesktop
{
    /// <summary>
    /// Marker files in the app data directory that change how the updater runs, for testing an
    /// install: their presence is the switch.
    /// </summary>
    public static class Files
    {
        /// <summary>
        /// Polls for updates every 5 minutes instead of every 90.
        /// </summary>
        public static string SpeedupUpdaterBackgroundTimerPath => Path.Combine(AppInfo.DataDirectory, "speedup_updater");

        /// <summary>
        /// Holds the address of an update package to install once, in place of the release
        /// manifest's.
        /// </summary>
        public static string UpdateOverridePath => Path.Combine(AppInfo.DataDirectory, "update_override");

        public const string UpdaterSimulatePowerFailureFileName = "updater_simulate_power_failure";

        /// <summary>
        /// Makes the updater end its process in the middle of replacing files.
        /// </summary>
        public static string UpdaterSimulatePowerFailurePath => Path.Combine(AppInfo.DataDirectory, UpdaterSimulatePowerFailureFileName);

        /// <summary>
        /// Makes the updater fail while replacing files, so that it rolls back.
        /// </summary>
        public static string UpdaterTriggerFileReplaceRollbackPath => Path.Combine(AppInfo.DataDirectory, "updater_trigger_rollback");
    }
}
