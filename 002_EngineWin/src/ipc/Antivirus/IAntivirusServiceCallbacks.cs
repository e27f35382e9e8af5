using System;
using System.Threading.Tasks;
using Avira.SavapiNET;
using AviraLib;
using SharedDesktop;

namespace Engine.Win.ipc.Antivirus
{
    /// <summary>
    /// Implemented by AntivirusServiceCallbacks, which IpcClients passes as the receiver for
    /// IAntivirusService. Every member returns a Task, so the service can await delivery.
    /// </summary>
    public interface IAntivirusServiceCallbacks
    {
        Task SystemScanProgressCallback(ScanProgressEventArgs progressArgs);

        Task QuickScanProgressCallback(ScanProgressEventArgs progressArgs);

        Task CustomScanProgressCallback(ScanProgressEventArgs progressArgs);

        Task SystemScanItemFound(ScanItemFoundArgs item);

        Task QuickScanItemFound(ScanItemFoundArgs item);

        Task CustomScanItemFound(ScanItemFoundArgs item);

        Task SafeFileScanComplete(SafeFileNotificationArgs item);

        Task SystemScanComplete(AvOperationResult result);

        Task QuickScanComplete(AvOperationResult result);

        Task CustomScanComplete(AvOperationResult result);

        /// <summary>
        /// Both detection callbacks return the action to take. This one also receives the default
        /// action the service would apply.
        /// </summary>
        Task<PELSAREXScanAction> DummyRealtimeScannerFileDetectedCallback(ScanItemFoundArgs args, PELSAREXScanAction defaultAction);

        Task<PELSAREXScanAction> RealtimeScannerFileDetectedCallback(ScanItemFoundArgs args, int timeLimit);

        Task BroadcastRealtimeStateFromService(bool isRealtimeEnabled, AvOperationResult resultInfo);

        Task RealtimeScannerFileAutoHandledCallback(ScanItemFoundArgs args, PELSAREXScanAction withAction);

        Task QuarantineUpdatedCallback();

        Task QuarantineDeleteProgressCallback(QuarantineProgressEventArgs args);

        Task QuarantineRestoreProgressCallback(QuarantineProgressEventArgs args);

        Task DefinitionUpdateStartedCallback();

        Task DefinitionUpdateFailedCallback(int error, string errorMessage);

        Task DefinitionUpdateCompletedCallback();

        Task ApcActionNotification(ApcScanData apcScanData);

        Task TestModeActivated();

        Task RebootRequired();

        Task OnSDKDownloadProgress(double progress, SDKDownloader.SDKStatus status);

        Task OnSDKDownloadComplete();

        Task OnSDKDownloadError(string error, string stackTrace);

        Task OnAviraDefinitionsProgress(double progress, SDKDownloader.SDKStatus status);

        Task OnAviraDefinitionsComplete();

        Task OnAviraDefinitionsError(Exception ex);
    }
}
