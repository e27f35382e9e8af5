using System.Threading.Tasks;

namespace Engine.Win.ipc.UrlBlock
{
    /// <summary>
    /// IpcClients registers UrlBlockerServiceCallbacks.Instance as the receiver for these calls.
    /// </summary>
    public interface IUrlBlockerServiceCallbacks
    {
        Task NotifyUrlBlocked(UrlBlockedEventArgs urlBlockArgs);

        Task NotifyUrlWarning(UrlWarningEventArgs urlWarningArgs);

        Task RaiseEnabledEvent();

        Task RaiseDisabledEvent();
    }
}
