/*
 * Declares shared enums, a file-metadata struct and callback delegate signatures used by the
 * library's scanning code. Several enums give two names the same numeric value, so casts and
 * comparisons treat those names as one member.
 */
namespace AviraLib {
    public enum PELSAREXScanAction {
        Quarantine,
        None,
        Delete,
        Repair,
        Whitelist,
        /// <summary>
        /// Report and Skip both equal None (1), so after a cast or comparison they are
        /// indistinguishable from None, and ToString may print any of the three names.
        /// </summary>
        Report = None,
        Skip = None
    }

    public enum CommitResult {
        OK,
        REBOOT_REQUIRED
    }

    /// <summary>
    /// Each value is the interval length in hours, for example Weekly is 7 × 24 = 168; Never is 0.
    /// </summary>
    public enum DefinitionUpdateInterval {
        Never = 0,
        Hourly = 1,
        TwoHourly = 2,
        FourHourly = 4,
        EightHourly = 8,
        TwelveHourly = 12,
        /// <summary>
        /// Alias of TwelveHourly; both hold 12.
        /// </summary>
        Every12Hours = TwelveHourly,
        Daily = 24,
        Weekly = 168
    }

    public enum ScanFileExtensionSelection {
        All,
        Smart,
        Custom
    }

    public enum CookieOrigin {
        Undefined = 0,
        Edge = 1,
        InternetExplorer = 2,
        Chrome = 3,
        Firefox = 4,
        Opera = 5,
        EdgeOrInternetExplorer = 6
    }

    public struct SysCacheItem {
        public int MTime;
        public int CTime;
        public long Length;
    }

    public enum QuarantineProgressMode {
        Delete,
        Restore,
    }

    public enum ScanItemCategory {
        MALWARE = 0,
        PUA,
        TRACKING_COOKIE,
        CLEAN
    }

    /// <summary>
    /// The handler returns the action to take for a realtime detection and also receives an int
    /// time limit.
    /// </summary>
    public delegate PELSAREXScanAction RealtimeVirusFoundHandler(ScanItemFoundArgs args, int timeLimit);
    public delegate void RealtimeVirusFoundAutoHandled(ScanItemFoundArgs args, PELSAREXScanAction action);
    public delegate void SafeFileScanCompleteHandler(SafeFileNotificationArgs args);
    public delegate void ApcActionHandler(Avira.SavapiNET.ApcScanData apcScanData);

    public enum ConflictingAntivirus {
        None = 0,
        Avast = 1,
        Avira = 2,
        Avg = 3,
        BitDefender = 4,
        BullGuard = 5,
        Eset = 6,
        FSecure = 7,
        GDataAntivirus = 8,
        GDataInternetSecurity = 9,
        GDataTotalSecurity = 10,
        K7Antivirus = 11,
        K7Total = 12,
        K7Ultimate = 13,
        Kaspersky = 14,
        Mcafee = 15,
        MalwareBytes = 16,
        NortonSecurity = 17,
        Panda = 18,
        Sophos = 19,
        TrendMicro = 20,
        Vipre = 21,
        TotalDefense = 22,
        Webroot = 23,
    }
}
