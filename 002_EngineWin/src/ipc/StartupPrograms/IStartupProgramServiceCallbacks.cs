using System.Threading.Tasks;
using SystemToolsWindows.StartupItems;

namespace Engine.Win.ipc.StartupPrograms
{
    /// <summary>
    /// Implemented by StartupProgramsServiceCallbacks, which IpcClients registers as the receiver
    /// for IStartupProgramService.
    /// </summary>
    public interface IStartupProgramServiceCallbacks
    {
        Task ScanStarted();

        Task ItemFound(StartupProgramEventArgs args);

        Task ItemLocationScanning(StartupProgramLocationScanningEventArgs args);

        Task ScanComplete();

        Task ApplyStateChangesStarted();

        Task StateChanged(StartupProgramEventArgs args);

        Task ApplyStateChangesComplete();

        Task RemoveDuplicateStarted();

        Task RemoveDuplicateComplete();
    }
}
