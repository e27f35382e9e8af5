using System.Threading.Tasks;
using SystemToolsWindows.Applications;

namespace Engine.Win.ipc.Applications
{
    /// <summary>
    /// Scan, program selection and uninstall each have a started/complete pair that brackets the
    /// per-item notifications.
    /// </summary>
    public interface IApplicationsServiceCallbacks
    {
        Task ScanStarted();

        Task ItemFound(ApplicationsEventArgs args);

        Task ItemStartingUninstall(ApplicationsEventArgs args);

        Task ItemUninstalled(ApplicationsEventArgs args);

        Task ScanComplete();

        Task SetProgramsToUninstallStarted();

        Task SetProgramsToUninstallComplete();

        Task UninstallWorkerStarting();

        Task UninstallWorkerCompleting();

        Task UninstallForXpAndLowerStarted();

        Task UninstallForXpAndLowerComplete();
    }
}
