using System;
using System.Collections.Generic;
using System.Linq;

namespace Utilizr.VPN
{
    /// <summary>
    /// Holds the providers the app can connect with, and the handler that gives the credentials
    /// for a connection type.
    /// </summary>
    public class VPNController : IVPNController
    {
        private readonly Func<ConnectionType, UserPass> _userPassHandler;
        private readonly bool _autoReconnect;
        private readonly Dictionary<ConnectionType, IVPNProvider> _providers;

        public VPNController(Func<ConnectionType, UserPass> userPassHandler, bool autoReconnect, params IVPNProvider[] providers)
        {
            _userPassHandler = userPassHandler;
            _autoReconnect = autoReconnect;
            _providers = providers.ToDictionary(p => p.ConnectionType);
        }
    }
}
