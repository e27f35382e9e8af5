namespace Engine.Win
{
    public static class SSDefaults
    {
        /// <summary>
        /// The leading space is part of the suffix appended to an entry name.
        /// </summary>
        public const string IPSEC_ENTRY_NAME_POSTFIX = " IKEv2";
        public const string OPENVPN_CONFIG_FILENAME = "openvpn.ovpn";

        public const string MESSAGE_ERROR_REDUNDANT_XP_CALL = "Security Center status through WMI is only written on Windows XP.";
        public const string WMI_STATUS_LOGCAT = "wmi-status";

        /// <summary>
        /// These values equal their own member names, so renaming one changes its value.
        /// </summary>
        public const string AMS_SUBDIRECTORY = nameof(AMS_SUBDIRECTORY);
        public const string AMS_DIRECTORY = nameof(AMS_DIRECTORY);
        public const string AMS_INSTALLER = nameof(AMS_INSTALLER);
        public const string AMS_DRIVER = nameof(AMS_DRIVER);
        public const string AMS_COMM_DLL = nameof(AMS_COMM_DLL);
        public const string AMS_DRIVER_DIR_64 = nameof(AMS_DRIVER_DIR_64);
        public const string AMS_DRIVER_DIR_32 = nameof(AMS_DRIVER_DIR_32);
        public const string AMS_DRIVER_DIR_POSTFIX = nameof(AMS_DRIVER_DIR_POSTFIX);
    }
}
