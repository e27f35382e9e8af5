using System.Threading.Tasks;
using SystemToolsWindows.DiskCleaner;

namespace Engine.Win.ipc.JunkShredder
{
    /// <summary>
    /// Scan and clean each have a started/complete pair that brackets their per-item notifications.
    /// </summary>
    public interface IJunkShredderServiceCallbacks
    {
        Task ScanStarted();

        Task ItemFound(DiskItemFoundEventArgs args);

        Task ItemScanned(DiskItemScannedEventArgs args);

        Task ScanComplete();

        Task CleanStarted();

        Task ItemDeleted(DiskItemDeletedEventArgs args);

        Task CleanComplete();
    }
}
