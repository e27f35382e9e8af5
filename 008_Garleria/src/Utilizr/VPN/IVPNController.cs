using System;

namespace Utilizr.VPN
{
    public interface IVPNController
    {
        /// <summary>
        /// Null when no connection is active; VPNController clears it on disconnect.
        /// </summary>
        ConnectionType? CurrentConnectionType { get; }
        void DisconnectAsync(Action disconnected);
    }
}
