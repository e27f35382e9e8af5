using System.Threading.Tasks;
using UiPath.CoreIpc;
using Utilizr.IPC;
using Utilizr.VPN;

namespace Engine.Win.ipc.VPN
{
    public interface IVpnService : IDuplexService, IAuthenticatedService
    {
        Task StopOpenVPN(Message message);

        /// <summary>
        /// Message comes first here because optional parameters must come last. If omitted, the
        /// mode defaults to "udp" and pingTimeout to 30.
        /// </summary>
        Task<int> RunOpenVpn(Message message, string host, string caFile, string mode = "udp", int pingTimeout = 30, string upScript = null, string downScript = null);

        Task<int> RunOpenVpnWithConfigFile(Message message, string host, string configFile, string upScript = null, string downScript = null);

        Task<VpnIpcResult> EnableKillswitch(Message message, HostEntry[] hostEntries, ADDR_AND_MASK[] remoteAddrs, ADDR_AND_MASK[] localAddrs, bool persistReboot);

        Task<VpnIpcResult> DisableKillswitch(Message message);

        Task<KillSwitchStatusResult> IsKillswitchEnabled(Message message);
    }
}
