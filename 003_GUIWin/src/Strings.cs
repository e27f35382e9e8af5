// Stand-in for a table of hidden strings: the real values are not known here and are not
// decoded, so every member returns its own name.
namespace GUI.Win
{
    /// <summary>
    /// Each constant's value is its own name, so renaming a constant changes its value too.
    /// </summary>
    public static class Strings
    {
        public const string AT_EvaluationEnding = nameof(AT_EvaluationEnding);
        public const string AT_TrayMsg = nameof(AT_TrayMsg);
        public const string ActivatedContinueDay = nameof(ActivatedContinueDay);
        public const string ActivatedContinueDays = nameof(ActivatedContinueDays);
        public const string ActivatedContinueToday = nameof(ActivatedContinueToday);
        public const string ActivatedMemberSince = nameof(ActivatedMemberSince);
        public const string ActivatedTitle = nameof(ActivatedTitle);
        public const string At_the_beginning__this_is_not_a_json_object_but_it_makes_importing_this_file_easer = nameof(At_the_beginning__this_is_not_a_json_object_but_it_makes_importing_this_file_easer);
        public const string At_the_end__this_is_not_a_json_object_but_it_makes_importing_this_file_easer = nameof(At_the_end__this_is_not_a_json_object_but_it_makes_importing_this_file_easer);
        public const string BrowserPasswordEvaluatingCTA = nameof(BrowserPasswordEvaluatingCTA);
        public const string BrowserPasswordEvaluatingEnds = nameof(BrowserPasswordEvaluatingEnds);
        public const string CaughtExceptionOnLogging = nameof(CaughtExceptionOnLogging);
        public const string CloseAppCategory = nameof(CloseAppCategory);
        public const string DBC_EvaluationEnding = nameof(DBC_EvaluationEnding);
        public const string DBC_TrayMsg = nameof(DBC_TrayMsg);
        public const string DOT_txt = nameof(DOT_txt);
        public const string Drivers = nameof(Drivers);
        public const string FlushLogsFailed = nameof(FlushLogsFailed);
        public const string GenerateTroubleshootingData = nameof(GenerateTroubleshootingData);
        public const string HardwareID_is = nameof(HardwareID_is);
        public const string Hosts_dot = nameof(Hosts_dot);
        public const string InstallLog = nameof(InstallLog);
        public const string InstallOps = nameof(InstallOps);
        public const string Installed_AVs = nameof(Installed_AVs);
        public const string Installed_NET_frameworks_are_0 = nameof(Installed_NET_frameworks_are_0);
        public const string InstallerProcessName = nameof(InstallerProcessName);
        public const string JCEvaluatingCTA = nameof(JCEvaluatingCTA);
        public const string JCEvaluatingEnds = nameof(JCEvaluatingEnds);
        public const string JunkCleanerTrayMsg = nameof(JunkCleanerTrayMsg);
        public const string Language_is = nameof(Language_is);
        public const string LearnMore = nameof(LearnMore);
        public const string MobileSecurity = nameof(MobileSecurity);
        public const string MobileSecurityEvalMsg = nameof(MobileSecurityEvalMsg);
        public const string NET_Framework_Description_is = nameof(NET_Framework_Description_is);
        public const string NotificationActionedSuffix = nameof(NotificationActionedSuffix);
        public const string NotificationEventPrefix = nameof(NotificationEventPrefix);
        public const string NotificationShownSuffix = nameof(NotificationShownSuffix);
        public const string Ok = nameof(Ok);
        public const string Operating_system_version = nameof(Operating_system_version);
        public const string PrivateBrowsingEvaluatingCTA = nameof(PrivateBrowsingEvaluatingCTA);
        public const string PrivateBrowsingEvaluatingEnds = nameof(PrivateBrowsingEvaluatingEnds);
        public const string PrivateBrowsingEvaluatingMessage = nameof(PrivateBrowsingEvaluatingMessage);
        public const string ProgramData = nameof(ProgramData);
        public const string Putting_together_troubleshooting_data_ = nameof(Putting_together_troubleshooting_data_);
        public const string Reg_Backup = nameof(Reg_Backup);
        public const string RevertToFreeScanTrial = nameof(RevertToFreeScanTrial);
        public const string Running_NET_version_is = nameof(Running_NET_version_is);
        public const string SS_EvaluationEnding = nameof(SS_EvaluationEnding);
        public const string SS_SeeMoreDetails = nameof(SS_SeeMoreDetails);
        public const string SS_TrayMsg = nameof(SS_TrayMsg);
        public const string SS_TrayMsgLearnMore = nameof(SS_TrayMsgLearnMore);
        public const string SWbemLocator = nameof(SWbemLocator);
        public const string SaveWIthPromoCode = nameof(SaveWIthPromoCode);
        public const string ScanNow = nameof(ScanNow);
        public const string System32_drivers__etc = nameof(System32_drivers__etc);
        public const string SystemRoot = nameof(SystemRoot);
        public const string TrayIconFolder = nameof(TrayIconFolder);
        public const string TrayIconIco = nameof(TrayIconIco);
        public const string TrayInitFailed = nameof(TrayInitFailed);
        public const string TroubleshootingCategory = nameof(TroubleshootingCategory);
        public const string TryingToDecompressCurrentLogs = nameof(TryingToDecompressCurrentLogs);
        public const string UI = nameof(UI);
        public const string V = nameof(V);
        public const string Version_is = nameof(Version_is);
        public const string Windows_Defender = nameof(Windows_Defender);
        /// <summary>
        /// The value is the identifier itself, leading underscore included.
        /// </summary>
        public const string _0 = nameof(_0);
        public const string _0_install_options_json = nameof(_0_install_options_json);
        public const string _0_product___1__json = nameof(_0_product___1__json);
        public const string r0_diagnostics_1_zip = nameof(r0_diagnostics_1_zip);
        public const string reserve_slot_cfg = nameof(reserve_slot_cfg);
    }
}
