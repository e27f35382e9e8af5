using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using Utilizr;
using Utilizr.Conversion;
using Utilizr.Info;

namespace SharedDesktop
{
    public class Updates : Loadable<Updates>
    {
        [JsonProperty]
        public bool IsUpdating { get; set; }

        [JsonProperty]
        public string InstalledAvSDKRelease { get; set; }

        [JsonProperty]
        public string WorkingDirectory { get; set; }

        [JsonProperty]
        public int LastRepairUpdateUtc { get; set; }

        [JsonIgnore]
        public bool LastRepairUpdateAtLeast24HoursOld => LastRepairUpdateUtc.ToDateTime(DateTimeKind.Utc).AddDays(1) < DateTime.UtcNow;

        /// <summary>
        /// Used when an app needs to update but launches a script then expects the script to complete
        /// in the case of a forced logout/reboot during the download/install process.
        /// 
        /// For gateway, especially since SharedDesktop and SharedAgent share a lot of update logic,
        /// to use this you need to clear this data when starting /finishing
        /// </summary>
        [JsonProperty]
        public List<SoftwareUpdate.UpdateTransaction> AppUpdateTransactions { get; set; } = new List<SoftwareUpdate.UpdateTransaction>();

        /// <summary>
        /// Marks an update as running and drops any earlier transactions. It saves at once so the
        /// flag is on disk even if the update is cut short.
        /// </summary>
        public static void Start()
        {
            Loadable<Updates>.Instance.IsUpdating = true;
            Loadable<Updates>.Instance.AppUpdateTransactions = new List<SoftwareUpdate.UpdateTransaction>();
            Updates.SaveInstance();
        }

        /// <summary>
        /// On error the transactions are kept and saved, so they stay in updates.json for a later
        /// run.
        /// </summary>
        public static void Finish(bool error=false)
        {
            Loadable<Updates>.Instance.IsUpdating = false;
            if (!error)
            {
                Loadable<Updates>.Instance.AppUpdateTransactions.Clear();
            }

            Updates.SaveInstance();
        }

        /// <summary>
        /// The JSON is stored and read without any transformation.
        /// </summary>
        protected override string CustomDeserializeStep(string source)
        {
            return source;
        }

        protected override string CustomSerializeStep(string source)
        {
            return source;
        }

        protected override string getLoadPath()
        {
            return Path.Combine(AppInfo.DataDirectory, "updates.json");
        }
    }
}
