namespace Engine.Win
{
    public static class Constants
    {
        /// <summary>
        /// Each nameof value equals its member name, so renaming a member changes the string it
        /// yields.
        /// </summary>
        public const string AccountType = nameof(AccountType);
        public const string Paid = nameof(Paid);
        public const string Free = nameof(Free);
        public const string Trial = nameof(Trial);
        public const string IsExpired = nameof(IsExpired);
        public const string Expired = nameof(Expired);
        public const string NotExpired = nameof(NotExpired);
        public const string Language = nameof(Language);

        /// <summary>
        /// Labels for response-time ranges in seconds; the last one covers anything above 20.
        /// </summary>
        public const string SLOW_API_0_4S = "0-4s";
        public const string SLOW_API_4_6S = "4-6s";
        public const string SLOW_API_6_10S = "6-10s";
        public const string SLOW_API_10_20S = "10-20s";
        public const string SLOW_API_20PLUS = "20+";

        /// <summary>
        /// A literal name, unlike the nameof entries below, so it stays fixed if the member is
        /// renamed.
        /// </summary>
        public const string MONITOR_SERVICE_NAME = "SecurityServiceMonitor";
        public const string REGISTER_SERVICES_BAT_NAME = nameof(REGISTER_SERVICES_BAT_NAME);
        public const string REGISTER_SERVICES_PARAMS_INSTALL = nameof(REGISTER_SERVICES_PARAMS_INSTALL);

        /// <summary>
        /// These values equal their own member names, so renaming one changes its value.
        /// </summary>
        public const string ALS_DATA_KEY = nameof(ALS_DATA_KEY);
        public const string APP_CENTER_EVENT_OAINSTALL_CONFLICT = nameof(APP_CENTER_EVENT_OAINSTALL_CONFLICT);
        public const string APP_CENTER_EVENT_OAINSTALL_CONFLICT_SOFTWARE = nameof(APP_CENTER_EVENT_OAINSTALL_CONFLICT_SOFTWARE);
        public const string APP_CENTER_EVENT_OAINSTALL_EXCEPTION = nameof(APP_CENTER_EVENT_OAINSTALL_EXCEPTION);
        public const string APP_CENTER_EVENT_OAINSTALL_FAILURE = nameof(APP_CENTER_EVENT_OAINSTALL_FAILURE);
        public const string AV_HAS_INSTALL_CONFLICT_KEY = nameof(AV_HAS_INSTALL_CONFLICT_KEY);
        public const string AV_REALTIME_AUTO_NOTIFY_UI_TIMEOUT_KEY = nameof(AV_REALTIME_AUTO_NOTIFY_UI_TIMEOUT_KEY);
        public const string CUSTOM_SCAN_CANCELLATION_REQUEST_KEY = nameof(CUSTOM_SCAN_CANCELLATION_REQUEST_KEY);
        public const string CUSTOM_SCAN_COMPLETED_RESULT_CALLBACK_KEY = nameof(CUSTOM_SCAN_COMPLETED_RESULT_CALLBACK_KEY);
        public const string CUSTOM_SCAN_EXCEPTION_KEY = nameof(CUSTOM_SCAN_EXCEPTION_KEY);
        public const string ON_ACCESS_DRIVER_INSTALLATION_FAILURE_KEY = nameof(ON_ACCESS_DRIVER_INSTALLATION_FAILURE_KEY);
        public const string ON_ACCESS_DRIVER_UNINSTALLATION_CONFLICT_INFO_KEY = nameof(ON_ACCESS_DRIVER_UNINSTALLATION_CONFLICT_INFO_KEY);
        public const string ON_ACCESS_DRIVER_UNINSTALLATION_CONFLICT_WITH_KEY = nameof(ON_ACCESS_DRIVER_UNINSTALLATION_CONFLICT_WITH_KEY);
        public const string ON_DEMAND_SCAN_CANCELLATION_REQUEST_KEY = nameof(ON_DEMAND_SCAN_CANCELLATION_REQUEST_KEY);
        public const string ON_DEMAND_SCAN_COMPLETED_RESULT_CALLBACK_KEY = nameof(ON_DEMAND_SCAN_COMPLETED_RESULT_CALLBACK_KEY);
        public const string ON_DEMAND_SCAN_EXCEPTION_KEY = nameof(ON_DEMAND_SCAN_EXCEPTION_KEY);
        public const string QUICK_SCAN_CANCELLATION_REQUEST_KEY = nameof(QUICK_SCAN_CANCELLATION_REQUEST_KEY);
        public const string QUICK_SCAN_COMPLETED_RESULT_CALLBACK = nameof(QUICK_SCAN_COMPLETED_RESULT_CALLBACK);
        public const string QUICK_SCAN_EXCEPTION_KEY = nameof(QUICK_SCAN_EXCEPTION_KEY);
        public const string REBOOT_BEFORE_DRIVER_UNINSTALL_COMPLETE_KEY = nameof(REBOOT_BEFORE_DRIVER_UNINSTALL_COMPLETE_KEY);
        public const string SCANNER_CONTROL_NOT_ALLOWED_AV_SERVICE = nameof(SCANNER_CONTROL_NOT_ALLOWED_AV_SERVICE);
        public const string SCANNER_DEFINITIONS_CHECK_FOR_UPDATES_FAILED_KEY = nameof(SCANNER_DEFINITIONS_CHECK_FOR_UPDATES_FAILED_KEY);
        public const string SCANNER_DEFINITIONS_CHECK_FOR_UPDATES_KEY = nameof(SCANNER_DEFINITIONS_CHECK_FOR_UPDATES_KEY);
        public const string SCANNER_DEFINITIONS_UPDATED_RESTART_MONITOR_KEY = nameof(SCANNER_DEFINITIONS_UPDATED_RESTART_MONITOR_KEY);
        public const string SCANNER_ENGINE_INVALID_FOLDER_KEY = nameof(SCANNER_ENGINE_INVALID_FOLDER_KEY);
        public const string SCANNER_ENGINE_REINITIALIZE_KEY = nameof(SCANNER_ENGINE_REINITIALIZE_KEY);
        public const string SCANNER_FAILED_TO_INITIALIZE_KEY = nameof(SCANNER_FAILED_TO_INITIALIZE_KEY);
        public const string SCANNER_INSTALLING_WSC_KEY = nameof(SCANNER_INSTALLING_WSC_KEY);
        public const string SCANNER_INSTANTIATE_ANTIVIRUS_EXCEPTION = nameof(SCANNER_INSTANTIATE_ANTIVIRUS_EXCEPTION);
        public const string SCANNER_LICENCE_UPDATE_FAILURE = nameof(SCANNER_LICENCE_UPDATE_FAILURE);
        public const string SCANNER_REBOOT_REQUIRED_BEFORE_INITIALIZING_KEY = nameof(SCANNER_REBOOT_REQUIRED_BEFORE_INITIALIZING_KEY);
        public const string SCANNER_SCAN_ALREADY_RUNNING_OBJECT = nameof(SCANNER_SCAN_ALREADY_RUNNING_OBJECT);
        public const string SCANNER_SDK_REDOWNLOAD_INITIATED_BY_USER_KEY = nameof(SCANNER_SDK_REDOWNLOAD_INITIATED_BY_USER_KEY);
        public const string SCANNER_TRIAL_INIT_NO_DRIVER_INSTALL = nameof(SCANNER_TRIAL_INIT_NO_DRIVER_INSTALL);
        public const string SCANNER_TRIAL_NO_SCANS_SKIP_WSC = nameof(SCANNER_TRIAL_NO_SCANS_SKIP_WSC);
        public const string SCANNER_UPDATES_RELOAD_FAILED_KEY = nameof(SCANNER_UPDATES_RELOAD_FAILED_KEY);
        public const string SCANNER_WSC_ALREADY_REGISTERED_SKIPPING_INSTALL_KEY = nameof(SCANNER_WSC_ALREADY_REGISTERED_SKIPPING_INSTALL_KEY);
        public const string SCANNER_WSC_INIT_FALSE_SKIP_INSTALL_KEY = nameof(SCANNER_WSC_INIT_FALSE_SKIP_INSTALL_KEY);
        public const string WSC_DISABLED_NOT_INSTALLED_KEY = nameof(WSC_DISABLED_NOT_INSTALLED_KEY);
    }
}
