using System;
using System.Threading.Tasks;
using Avira.SavapiNET;
using AviraLib;
using SharedDesktop;
using Utilizr;
using Utilizr.IPC;

namespace Engine.Win.ipc.Antivirus
{
    /// <summary>
    /// Receives the antivirus service's calls back into the engine and re-raises each one as a
    /// matching .NET event, so UI code can subscribe without touching IPC. It also implements
    /// ICallbackContext so IpcClients can report a lost connection through Disconnected.
    /// </summary>
    public class AntivirusServiceCallbacks : IAntivirusServiceCallbacks, ICallbackContext
    {
        static AntivirusServiceCallbacks _instance;
        public static AntivirusServiceCallbacks Instance
        {
            // Created on first access. Because the constructor is private, instances come only
            // through this property, so IpcClients and every subscriber share the object it
            // returns.
            get { return _instance ?? (_instance = new AntivirusServiceCallbacks()); }
        }

        AntivirusServiceCallbacks()
        {
        }

        public event EventHandler<ScanProgressEventArgs> SystemScanProgress;
        public event EventHandler<ScanProgressEventArgs> QuickScanProgress;
        public event EventHandler<ScanProgressEventArgs> CustomScanProgress;
        public event EventHandler<ScanItemFoundArgs> SystemScanFoundItem;
        public event EventHandler<ScanItemFoundArgs> QuickScanFoundItem;
        public event EventHandler<ScanItemFoundArgs> CustomScanFoundItem;
        public event EventHandler<AvOperationResult> SystemScanCompleted;
        public event EventHandler<AvOperationResult> QuickScanCompleted;
        public event EventHandler<AvOperationResult> CustomScanCompleted;
        public event EventHandler QuarantineUpdated;
        public event EventHandler<QuarantineProgressEventArgs> QuarantineDeleteProgress;
        public event EventHandler<QuarantineProgressEventArgs> QuarantineRestoreProgress;
        public event EventHandler<SDKDownloadEventArgs> SDKDownloadProgress;
        public event EventHandler<SDKDownloadEventArgs> SDKDownloadError;
        public event EventHandler<SDKDownloadEventArgs> SDKDownloadComplete;
        public event EventHandler<SDKDownloadEventArgs> AviraDefinitionsProgress;
        public event EventHandler<SDKDownloadEventArgs> AviraDefinitionsError;
        public event EventHandler<SDKDownloadEventArgs> AviraDefinitionsComplete;
        public event EventHandler<ApcScanData> ApcAction;
        public event EventHandler Disconnected;

        /// <summary>
        /// These methods contain no await, so they run synchronously. Handlers execute on the
        /// thread delivering the callback, and a handler exception faults the returned Task instead
        /// of being thrown to the caller. With no subscribers, nothing happens.
        /// </summary>
        public async Task SystemScanProgressCallback(ScanProgressEventArgs progressArgs)
        {
            SystemScanProgress?.Invoke(this, progressArgs);
        }

        public async Task QuickScanProgressCallback(ScanProgressEventArgs progressArgs)
        {
            QuickScanProgress?.Invoke(this, progressArgs);
        }

        public async Task CustomScanProgressCallback(ScanProgressEventArgs progressArgs)
        {
            CustomScanProgress?.Invoke(this, progressArgs);
        }

        public async Task SystemScanItemFound(ScanItemFoundArgs item)
        {
            SystemScanFoundItem?.Invoke(this, item);
        }

        public async Task QuickScanItemFound(ScanItemFoundArgs item)
        {
            QuickScanFoundItem?.Invoke(this, item);
        }

        public async Task CustomScanItemFound(ScanItemFoundArgs item)
        {
            CustomScanFoundItem?.Invoke(this, item);
        }

        /// <summary>
        /// This notification is received but not raised as an event.
        /// </summary>
        public async Task SafeFileScanComplete(SafeFileNotificationArgs item)
        {
        }

        public async Task SystemScanComplete(AvOperationResult result)
        {
            SystemScanCompleted?.Invoke(this, result);
        }

        public async Task QuickScanComplete(AvOperationResult result)
        {
            QuickScanCompleted?.Invoke(this, result);
        }

        public async Task CustomScanComplete(AvOperationResult result)
        {
            CustomScanCompleted?.Invoke(this, result);
        }

        /// <summary>
        /// Hands back the action the service proposed, unchanged.
        /// </summary>
        public async Task<PELSAREXScanAction> DummyRealtimeScannerFileDetectedCallback(ScanItemFoundArgs args, PELSAREXScanAction defaultAction)
        {
            return defaultAction;
        }

        public async Task<PELSAREXScanAction> RealtimeScannerFileDetectedCallback(ScanItemFoundArgs args, int timeLimit)
        {
            // Ignores the detection details and the time limit. Every detection gets the action
            // currently configured in AntivirusConfig.
            return Loadable<AntivirusConfig>.Instance.OnAccessDefaultDetectedAction;
        }

        /// <summary>
        /// The realtime state broadcast is accepted here without raising an event.
        /// </summary>
        public async Task BroadcastRealtimeStateFromService(bool isRealtimeEnabled, AvOperationResult resultInfo)
        {
        }

        public async Task RealtimeScannerFileAutoHandledCallback(ScanItemFoundArgs args, PELSAREXScanAction withAction)
        {
        }

        public async Task QuarantineUpdatedCallback()
        {
            QuarantineUpdated?.Invoke(this, EventArgs.Empty);
        }

        public async Task QuarantineDeleteProgressCallback(QuarantineProgressEventArgs args)
        {
            QuarantineDeleteProgress?.Invoke(this, args);
        }

        public async Task QuarantineRestoreProgressCallback(QuarantineProgressEventArgs args)
        {
            QuarantineRestoreProgress?.Invoke(this, args);
        }

        public async Task DefinitionUpdateStartedCallback()
        {
        }

        public async Task DefinitionUpdateFailedCallback(int error, string errorMessage)
        {
        }

        public async Task DefinitionUpdateCompletedCallback()
        {
        }

        public async Task ApcActionNotification(ApcScanData apcScanData)
        {
            ApcAction?.Invoke(this, apcScanData);
        }

        public async Task TestModeActivated()
        {
        }

        public async Task RebootRequired()
        {
        }

        public async Task OnSDKDownloadProgress(double progress, SDKDownloader.SDKStatus status)
        {
            SDKDownloadProgress?.Invoke(this, new SDKDownloadEventArgs { Progress = progress, Status = status });
        }

        public async Task OnSDKDownloadComplete()
        {
            // Progress 1 marks completion. Status keeps its default value.
            SDKDownloadComplete?.Invoke(this, new SDKDownloadEventArgs { Progress = 1 });
        }

        public async Task OnSDKDownloadError(string error, string stackTrace)
        {
            // The service sends the message and the stack trace as separate strings. They are
            // joined with a newline into one Exception message for subscribers, and Progress stays
            // 0.
            SDKDownloadError?.Invoke(this, new SDKDownloadEventArgs { Error = new Exception(error + Environment.NewLine + stackTrace) });
        }

        public async Task OnAviraDefinitionsProgress(double progress, SDKDownloader.SDKStatus status)
        {
            AviraDefinitionsProgress?.Invoke(this, new SDKDownloadEventArgs { Progress = progress, Status = status });
        }

        public async Task OnAviraDefinitionsComplete()
        {
            AviraDefinitionsComplete?.Invoke(this, new SDKDownloadEventArgs { Progress = 1 });
        }

        public async Task OnAviraDefinitionsError(Exception ex)
        {
            AviraDefinitionsError?.Invoke(this, new SDKDownloadEventArgs { Error = ex });
        }

        public async Task RaiseDisconnectEvent()
        {
            // IpcClients raises this when a connect fails and when an established connection
            // closes.
            Disconnected?.Invoke(this, new EventArgs());
        }
    }
}
