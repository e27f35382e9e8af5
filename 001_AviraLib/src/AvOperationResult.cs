using System;

namespace AviraLib
{
    /// <summary>
    /// Uses bit values, so several error kinds can be combined in one result.
    /// </summary>
    [Flags]
    public enum ErrorTypeFlag
    {
        None = 0,
        Generic = 1,
        LicenceDownloadFailure = 2,
        AntivirusEngineNotInitialised = 4,
        OnDemandScanAlreadyRunning = 8,
        OADriverInstallFailure = 16,
        OADriverInstallConflictDetected = 32,
        RebootForDrivers = 64,
        RebootForEngine = 128,
        MissingVdfs = 256,
    }

    public class AvOperationResult
    {
        public ErrorTypeFlag ErrorFlags { get; set; }
        public string Error { get; set; }
        public string SoftwareName { get; set; }
        public bool IsCancelled { get; set; }

        public bool HasError => ErrorFlags != ErrorTypeFlag.None;
        /// <summary>
        /// A cancelled result without error flags counts as neither successful nor an error.
        /// </summary>
        public bool Successful => !HasError && !IsCancelled;

        public static AvOperationResult Success() => new AvOperationResult();

        public static AvOperationResult Cancelled() => new AvOperationResult { IsCancelled = true };

        /// <summary>
        /// An exception contributes only its message, and a null error leaves Error null. Passing
        /// None gives a result that counts as successful.
        /// </summary>
        public static AvOperationResult Failed(object error, ErrorTypeFlag errorType, string softwareName = null)
        {
            return new AvOperationResult
            {
                ErrorFlags = errorType,
                Error = error is Exception ex ? ex.Message : error?.ToString(),
                SoftwareName = softwareName,
            };
        }
    }
}
