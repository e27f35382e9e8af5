using System.Threading.Tasks;

namespace Engine.Win.ipc.VPN
{
    /// <summary>
    /// Its only member is Hello. IpcClients registers VpnServiceCallbacks.Instance as the receiver.
    /// </summary>
    public interface IVpnServiceCallbacks
    {
        Task Hello();
    }
}
