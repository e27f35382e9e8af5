using System.Collections.Generic;
using System.Threading.Tasks;
using SystemToolsWindows.DiskCleaner;
using UiPath.CoreIpc;
using Utilizr.IPC;

namespace Engine.Win.ipc.JunkShredder
{
    /// <summary>
    /// Paths to delete are sent in chunks through QueueCleanChunk rather than in one call. The pid
    /// here is a uint.
    /// </summary>
    public interface IJunkShredderService : IDuplexService, IAuthenticatedService
    {
        Task<bool> SetIdentity(uint pid, Message message);

        Task AbortScan(Message message);

        Task<bool> StartScan(DiskCleanerInfo info, bool includeDownloads, Message message);

        Task<bool> QueueCleanChunk(IEnumerable<DiskItem> pathsToDeleteChunk, Message message);

        Task<bool> StartClean(DiskCleanerInfo info, Message message);
    }
}
