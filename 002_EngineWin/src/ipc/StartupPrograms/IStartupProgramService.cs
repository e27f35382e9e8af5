using System.Threading.Tasks;
using SystemToolsWindows.StartupItems;
using UiPath.CoreIpc;
using Utilizr.IPC;

namespace Engine.Win.ipc.StartupPrograms
{
    /// <summary>
    /// Scan and ApplyStateChange take a user SID. RemoveDuplicates does not.
    /// </summary>
    public interface IStartupProgramService : IDuplexService, IAuthenticatedService
    {
        Task<bool> Scan(string userSID, Message message);

        Task AbortScan(Message message);

        Task<bool> ApplyStateChange(StartupProgramEventArgs startupProgram, bool newStateIsEnabled, string userSID, Message message);

        Task<bool> RemoveDuplicates(StartupProgramEventArgs duplicate, Message message);
    }
}
