namespace Engine.Win
{
    /// <summary>
    /// Log categories, messages and crash-report keys of the Windows engine.
    /// </summary>
    public static class WinConstants
    {
        public const string QUARANTINE_OPERATION_FAILURE = nameof(QUARANTINE_OPERATION_FAILURE);
        public const string QUARANTINE_OPERATION_DELETE_FAILURE = nameof(QUARANTINE_OPERATION_DELETE_FAILURE);
        public const string QUARANTINE_OPERATION_RESTORE_FAILURE = nameof(QUARANTINE_OPERATION_RESTORE_FAILURE);
        public const string QUARANTINE_OPERATION_FAILURE_STATUS = nameof(QUARANTINE_OPERATION_FAILURE_STATUS);
        public const string ANTI_VIRUS_ON_ACCESS_DRIVER_FAILURE_DATA = nameof(ANTI_VIRUS_ON_ACCESS_DRIVER_FAILURE_DATA);
        public const string DATA_OADRIVER_ERROR_CODE_KEY = nameof(DATA_OADRIVER_ERROR_CODE_KEY);
        public const string DATA_OADRIVER_ERROR_KEY = nameof(DATA_OADRIVER_ERROR_KEY);
        public const string DATA_ON_ACCESS_DRIVER_FAILURE_RAYGUN_TAG = nameof(DATA_ON_ACCESS_DRIVER_FAILURE_RAYGUN_TAG);
    }
}
