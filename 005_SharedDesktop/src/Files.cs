using System.IO;
using Utilizr.Info;

namespace SharedDesktop
{
    public static class Files
    {
        /// <summary>
        /// Paths are rebuilt from AppInfo.DataDirectory on every access.
        /// </summary>
        public static string SpeedupUpdaterBackgroundTimerPath => Path.Combine(AppInfo.DataDirectory, "speedup_updater");

        public static string UpdateOverridePath => Path.Combine(AppInfo.DataDirectory, "update_override");

        /// <summary>
        /// A constant, so the bare file name can be used without a directory.
        /// </summary>
        public const string UpdaterSimulatePowerFailureFileName = "updater_simulate_power_failure";

        public static string UpdaterSimulatePowerFailurePath => Path.Combine(AppInfo.DataDirectory, UpdaterSimulatePowerFailureFileName);

        public static string UpdaterTriggerFileReplaceRollbackPath => Path.Combine(AppInfo.DataDirectory, "updater_trigger_rollback");
    }
}
