using System.Collections.Generic;
using System.IO;
using Utilizr;
using Utilizr.Info;

namespace SharedDesktop
{
    public class Settings : Loadable<Settings>
    {
        public string ReleaseStream { get; set; } = SoftwareUpdate.UpdateManager.RELEASE_LIVE;

        public bool ShowMarketingMessages { get; set; } = true;
        public bool ShowNewFeatureUpsellAlerts { get; set; } = true;
        public bool ShowAntivirusMessages { get; set; } = true;
        public bool ShowSystemBoostMessages { get; set; } = true;
        public bool ShowVpnMessages { get; set; } = true;
        public bool ShowRenewalsMessages { get; set; } = true;
        public bool ShowPwdVaultAlerts { get; set; } = true;
        public bool ShowWebShieldAlerts { get; set; } = true;
        public bool VpnUnsecureWifiConnectionNotifcation { get; set; } = true;

        public bool EnableSilentMode { get; set; }

        public bool ClientWindowClosingDoNotShowAgain { get; set; }
        public ClientWindowClosingAction ClientWindowClosingBehaviour { get; set; } = ClientWindowClosingAction.Hide;

        public WebshieldUserMode WebshieldUserMode { get; set; } = WebshieldUserMode.Default;
        public bool WebshieldBlockLowTrust { get; set; }
        public bool WebshieldBlockCrypto { get; set; }

        public bool AutostartRealtimeScanner { get; set; } = true;
        public bool OnAccessScannerScanArchives { get; set; }
        public bool OnAccessScanCloudFiles { get; set; }
        public bool OnDemandScanCloudFiles { get; set; }
        public bool EnableVerboseLogging { get; set; }

        public List<string> ExcludedDuplicateFiles { get; set; } = new List<string>();
        public List<string> ExcludedDuplicateFolders { get; set; } = new List<string>();

        public bool PwdVaultAutoLockNotifcation { get; set; } = true;
        /// <summary>
        /// This has no initialiser, so it starts as Lock.
        /// </summary>
        public Model.AutoLockUnsavedAction PwdVaultAutoLockUnsavedChangesAction { get; set; }

        public int LastPwdVaultBackupTimestamp { get; set; }

        public List<string> GetExcludedDuplicateFiles()
        {
            // A null list, such as one set from stored data, yields a new empty list that is not
            // stored. Additions made to it are lost.
            return ExcludedDuplicateFiles ?? new List<string>();
        }

        public List<string> GetExcludedDuplicateFolders()
        {
            return ExcludedDuplicateFolders ?? new List<string>();
        }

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
            // Kept in the per-user data directory, unlike SavapiCheck, which reads from the
            // application directory.
            return Path.Combine(AppInfo.DataDirectory, "settings.json");
        }
    }
}
