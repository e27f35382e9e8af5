using System;
using System.Collections.Generic;
using System.Linq;

namespace Utilizr.VPN
{
    public class VPNController : IVPNController
    {
        private readonly Func<ConnectionType, UserPass> _userPassHandler;
        private readonly bool _autoReconnect;
        private readonly Dictionary<ConnectionType, IVPNProvider> _providers;

        public VPNController(Func<ConnectionType, UserPass> userPassHandler, bool autoReconnect, params IVPNProvider[] providers)
        {
            _userPassHandler = userPassHandler;
            _autoReconnect = autoReconnect;
            // ToDictionary throws ArgumentException if two providers report the same
            // ConnectionType.
            _providers = providers.ToDictionary(p => p.ConnectionType);
        }

        public ConnectionType? CurrentConnectionType { get; private set; }

        public void DisconnectAsync(Action disconnected)
        {
            // Clears the state first, then invokes the callback synchronously on the caller's
            // thread.
            CurrentConnectionType = null;
            disconnected?.Invoke();
        }
    }
}
