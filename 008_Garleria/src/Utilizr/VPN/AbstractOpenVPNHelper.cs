using System;

namespace Utilizr.VPN
{
    public delegate void ConnectWorkCallback(CallbackHandlerArgs args, Exception ex);

    public delegate void KillConnectionCallback(Exception ex);

    public class CallbackHandlerArgs
    {
        /// <summary>
        /// The management port of the OpenVPN process started, or -1 when none was.
        /// </summary>
        public int Port { get; set; }
    }

    /// <summary>
    /// Starts and stops the OpenVPN process for OpenVPNProvider, wherever the process has to run.
    /// </summary>
    public abstract class AbstractOpenVPNHelper
    {
        protected abstract void ConnectWorkWithCA(string host, string caFilePath, string mode, int ovpnPort, ConnectWorkCallback callback = null);

        protected abstract void ConnectWorkWithConfig(string host, string configFile, string mode, int ovpnPort, ConnectWorkCallback callback = null);

        protected abstract void KillAllOpenVPNConnectionsWork(KillConnectionCallback callback = null);
    }
}
