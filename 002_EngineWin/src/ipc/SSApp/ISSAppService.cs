using System.Threading.Tasks;
using UiPath.CoreIpc;
using Utilizr.IPC;

namespace Engine.Win.ipc.SSApp
{
    /// <summary>
    /// Each Updater* callback in ISSAppServiceCallbacks takes the same isUserInitiated flag that
    /// CheckForUpdates sends.
    /// </summary>
    public interface ISSAppService : IDuplexService, IAuthenticatedService
    {
        Task FlushLogs(Message message);

        Task<bool> CheckForUpdates(string releaseStream, bool isUserInitiated, bool allowSameVersionForRepair, Message message);

        Task<bool> AddChromeExtensionKey(string userSID, string extensionID, Message message);

        Task AddNativeMessageHostKeys(Message message);

        Task InvalidateLocale(string locale, Message message);

        Task InvalidateAccountType(Message message);
    }
}
