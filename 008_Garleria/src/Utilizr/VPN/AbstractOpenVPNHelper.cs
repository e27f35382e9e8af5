using System;

namespace Utilizr.VPN
{
    public delegate void ConnectWorkCallback(CallbackHandlerArgs args, Exception ex);

    public delegate void KillConnectionCallback(Exception ex);

    public class CallbackHandlerArgs
    {
        public int Port { get; set; }
    }

    /// <summary>
    /// Connects from either a CA file or a full config file. Callbacks are optional and default to
    /// null.
    /// </summary>
    public abstract class AbstractOpenVPNHelper
    {
        protected abstract void ConnectWorkWithCA(string host, string caFilePath, string mode, int ovpnPort, ConnectWorkCallback callback = null);

        protected abstract void ConnectWorkWithConfig(string host, string configFile, string mode, int ovpnPort, ConnectWorkCallback callback = null);

        protected abstract void KillAllOpenVPNConnectionsWork(KillConnectionCallback callback = null);
    }
}
