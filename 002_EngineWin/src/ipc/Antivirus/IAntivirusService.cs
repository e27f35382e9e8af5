using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AviraLib;
using UiPath.CoreIpc;
using Utilizr.IPC;

namespace Engine.Win.ipc.Antivirus
{
    /// <summary>
    /// Contract for the antivirus service. IpcClients authenticates each connection and registers
    /// for callbacks before handing out this proxy. Replies that are not return values therefore
    /// arrive through IAntivirusServiceCallbacks on the same connection.
    /// </summary>
    public interface IAntivirusService : IDuplexService, IAuthenticatedService
    {
        /// <summary>
        /// The pid here is an int, whereas IJunkShredderService.SetIdentity takes a uint.
        /// </summary>
        Task<bool> SetIdentity(int pid, Message message);

        /// <summary>
        /// Returns a plain Task. The callback interface has separate progress, completion and error
        /// notifications for both the SDK download and definitions.
        /// </summary>
        Task DownloadAviraSDK(bool downloadOnly, bool performDefinitionUpdate, bool wipeCurrentSdk, Message message);

        Task UpdateAviraDefinitions(Message message);

        Task<DefintionsInfo> GetDefinitionVersion(Message message);

        /// <summary>
        /// Unlike most members, this call and the Is* queries take no Message argument.
        /// </summary>
        Task<Version> GetApiVersion();

        Task<AvOperationResult> InitializeAntivirusSDK(bool enableRealtime, Message message);

        Task TestReloadAntivirusEngine(Message message);

        Task<AvOperationResult> ReloadAntivirusSDKWithDriverInstall(Message message);

        Task<bool> IsAntivirusInitialised();

        Task SetScanCompleteNotifyFilter(string[] pathFilter, string[] extensionFilter, Message message);

        Task EnableFolderWatcher(bool enable, string userDownloadsPath, Message message);

        Task<AvOperationResult> EnableRealtimeScanner(bool broadcast, Message message);

        Task<AvOperationResult> PauseRealtimeScanner(bool broadcast, Message message);

        Task<bool> IsRealtimeEnabled();

        Task<bool> HasQuarantineItems(Message message);

        Task<QuarantineItem[]> GetQuarantineItems(Message message);

        Task<bool> DeleteQuarantineItem(QuarantineItem item, Message message);

        /// <summary>
        /// Batch forms of the single-item calls. The callback interface has delete and restore
        /// progress notifications for these operations.
        /// </summary>
        Task<bool> DeleteQuarantineItems(List<QuarantineItem> items, Message message);

        Task<bool> RestoreQuarantineItem(QuarantineItem item, string userDesktopPath, Message message);

        Task<bool> RestoreQuarantineItems(List<QuarantineItem> items, string userDesktop, Message message);

        Task<List<QuarantineResult>> MoveFilesToQuarantine(List<MoveQuarantineArgs> files, Message message);

        Task<QuarantineResult> MoveFileToQuarantine(MoveQuarantineArgs file, Message message);

        Task<QuarantineItem> CopyFileToQuarantine(string file, string threatName, string threatType, Message message);

        Task<AvOperationResult> StartSystemScan(OnDemandScanInfo scanInfo, Message message);

        Task<bool> IsRunningSystemScan();

        Task<AvOperationResult> StartQuickScan(OnDemandScanInfo scanInfo, Message message);

        Task<bool> IsRunningQuickScan();

        Task<AvOperationResult> StartCustomScan(OnDemandScanInfo scanInfo, Message message);

        Task<bool> IsRunningCustomScan();

        Task<bool> AttemptRepairScan(string file, Message message);

        Task<bool> IsRunningScan();

        Task AbortAnyScan(Message message);

        Task PauseResumeAnyScan(bool isPaused, Message message);

        Task<bool> IsUpdatingVirusDefinitions();

        Task PerformDefinitionUpdate(Message message);

        Task<bool> AddFilesOnDemandExclusions(string file, Message message);

        Task<bool> AddFoldersOnDemandExclusions(string folder, Message message);

        /// <summary>
        /// The path alone does not say whether it was added as a file or a folder exclusion, so
        /// isFile carries that.
        /// </summary>
        Task<bool> RemovePathOnDemandExclusions(string path, bool isFile, Message message);

        Task<IEnumerable<string>> GetOnDemandExcludedPaths(Message message);

        Task<IEnumerable<string>> GetOnDemandExcludedFiles(Message message);

        Task<IEnumerable<string>> GetOnDemandExcludedFolders(Message message);

        Task<string[]> GetOnDemandFileExtensionsCustom(Message message);

        Task<bool> SetOnDemandFileExtensionsCustom(string[] extensions, Message message);

        Task<ScanFileExtensionSelection> GetOnDemandFileExtensionSelection(Message message);

        Task<bool> SetOnDemandFileExtensionSelection(ScanFileExtensionSelection selection, Message message);

        Task<bool> AddFilesOnAccessExclusions(string file, Message message);

        Task<bool> AddFoldersOnAccessExclusions(string folder, Message message);

        Task<bool> AddProcessesOnAccessExclusions(string process, Message message);

        /// <summary>
        /// Processes have their own removal call, so this one only takes file or folder paths,
        /// chosen by isFile.
        /// </summary>
        Task<bool> RemovePathOnAccessExclusions(string path, bool isFile, Message message);

        Task<bool> RemoveProcessOnAccessExclusions(string process, Message message);

        Task<IEnumerable<string>> GetOnAccessExcludedPaths(Message message);

        Task<IEnumerable<string>> GetOnAccessExcludedFiles(Message message);

        Task<IEnumerable<string>> GetOnAccessExcludedFolders(Message message);

        Task<IEnumerable<string>> GetOnAccessExcludedProcesses(Message message);

        Task<string[]> GetOnAccessFileExtensionsCustom(Message message);

        /// <summary>
        /// Unlike the on-demand setter, this one lets the caller decide whether the scanner's
        /// extension selection is refreshed afterwards.
        /// </summary>
        Task<bool> SetOnAccessFileExtensionsCustom(string[] extensions, bool refreshScannerSelection, Message message);

        Task<ScanFileExtensionSelection> GetOnAccessFileExtensionSelection(Message message);

        Task<bool> SetOnAccessDefaultDetectedAction(PELSAREXScanAction action, Message message);

        Task<PELSAREXScanAction> GetOnAccessDefaultDetectedAction(Message message);

        Task<DefinitionUpdateInterval> GetDefinitionUpdateInterval(Message message);

        Task<bool> SetDefinitionUpdateInterval(DefinitionUpdateInterval interval, Message message);

        Task<bool> SetOnAccessFileExtensionSelection(ScanFileExtensionSelection selection, Message message);

        Task<AvOperationResult> InstallOnAccessDriver(Message message);

        Task RegisterWSC(Message message);

        Task UpdateWscState(Message message);

        Task StopPSVCForUpdates(Message message);

        Task<AvOperationResult> SetOnAccessApcEnabled(bool enable, Message message);

        Task RefreshApcKey(Message message);

        Task RefreshApcMax(Message message);

        Task<AvOperationResult> SetOnDemandApcEnabled(bool enable, Message message);

        Task<AvOperationResult> SetOnAccessScanArchives(bool value, Message message);

        Task<AvOperationResult> SetVerboseLoggingEnabled(bool value, Message message);
    }
}
