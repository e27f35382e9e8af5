using System.Threading.Tasks;
using SharedDesktop.SoftwareUpdate;

namespace Engine.Win.ipc.SSApp
{
    /// <summary>
    /// The two Task&lt;bool&gt; members return an answer to the service. The other members are
    /// notifications with no reply value.
    /// </summary>
    public interface ISSAppServiceCallbacks
    {
        Task SendLogsFlushed();

        Task<bool> UpdaterAllowCheckingForUpdates(bool isUserInitiated);

        Task UpdaterCheckingForUpdates(bool isUserInitiated);

        Task UpdaterUpdatesFound(bool isUserInitiated);

        Task UpdaterNoUpdateRequired(bool isUserInitiated);

        Task<bool> UpdaterAllowUpdate(bool isUserInitiated);

        Task UpdaterApplyingUpdate(bool isUserInitiated);

        Task UpdaterUpdateStatusChanged(bool isUserInitiated, double percent, UpdateProgressStatus status);

        Task UpdaterUpdateFailed(bool isUserInitiated, string errorMessage);

        Task UpdaterUpdatedSuccessfully(bool isUserInitiated);

        Task UpdaterRestartRequired(bool isUserInitiated);
    }
}
