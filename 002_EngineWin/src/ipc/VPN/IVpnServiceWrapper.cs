/*
 * Turns an IVpnService IPC proxy into blocking calls: each method builds a fresh Message, passes
 * it with its arguments to the matching proxy method and waits on the returned task. The wrapper
 * keeps only the proxy it was given, and the Wrapper extension makes a new wrapper around that
 * proxy on every call.
 */
using UiPath.CoreIpc;
using Utilizr.VPN;
using Utilizr;
using Utilizr.Threading;

namespace Engine.Win.ipc.VPN
{
    public class IVpnServiceWrapper
    {
        IVpnService _svc;
        public IVpnServiceWrapper(IVpnService svc)
        {
            _svc = svc;
        }

        public void StopOpenVPN()
        {
            // Wait blocks the calling thread until the service call ends, and a failed call
            // surfaces as an AggregateException.
            _svc.StopOpenVPN(new Message()).Wait();
        }
        /// <summary>
        /// The defaults, udp and 30, are forwarded unchanged to the service.
        /// </summary>
        public int RunOpenVpn(string host, string caFile, string mode = "udp", int pingTimeout = 30, string upScript = null, string downScript = null)
        {
            return _svc.RunOpenVpn(new Message(), host, caFile, mode, pingTimeout, upScript, downScript).Result;
        }
        public int RunOpenVpnWithConfigFile(string host, string configFile, string upScript = null, string downScript = null)
        {
            return _svc.RunOpenVpnWithConfigFile(new Message(), host, configFile, upScript, downScript).Result;
        }
        public Utilizr.IPC.AuthResult Authenticate(string token)
        {
            // Unlike the other calls, Authenticate passes the token before the Message.
            return _svc.Authenticate(token, new Message()).Result;
        }
        public VpnIpcResult EnableKillswitch(HostEntry[] hostEntries, ADDR_AND_MASK[] remoteAddrs, ADDR_AND_MASK[] localAddrs, bool persistReboot)
        {
            return _svc.EnableKillswitch(new Message(), hostEntries, remoteAddrs, localAddrs, persistReboot).Result;
        }
        public VpnIpcResult DisableKillswitch()
        {
            return _svc.DisableKillswitch(new Message()).Result;
        }
        public KillSwitchStatusResult IsKillswitchEnabled()
        {
            return _svc.IsKillswitchEnabled(new Message()).Result;
        }
    }

    public static class IVpnServiceExtensions
    {
        public static IVpnServiceWrapper Wrapper(this IVpnService svc)
        {
            return new IVpnServiceWrapper(svc);
        }
    }
}
