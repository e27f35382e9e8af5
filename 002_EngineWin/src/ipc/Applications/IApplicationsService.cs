using System.Collections.Generic;
using System.Threading.Tasks;
using SystemToolsWindows.Applications;
using UiPath.CoreIpc;
using Utilizr.IPC;

namespace Engine.Win.ipc.Applications
{
    /// <summary>
    /// Authenticated and registered for callbacks by IpcClients before use. Scan and uninstall
    /// progress is reported through IApplicationsServiceCallbacks.
    /// </summary>
    public interface IApplicationsService : IDuplexService, IAuthenticatedService
    {
        Task<bool> StartScan(string userSID, Message message);

        Task AbortScan(Message message);

        Task<bool> SetProgramsToUninstall(List<ApplicationsEventArgs> applications, Message message);

        Task<IEnumerable<ApplicationsEventArgs>> GetProgramsToUninstall(Message message);

        Task SendUninstallWorkerStarting(Message message);

        Task SendItemStartingUninstall(ApplicationsEventArgs application, Message message);

        Task SendItemUninstalled(ApplicationsEventArgs application, Message message);

        Task SendUninstallWorkerCompleting(Message message);
    }
}
