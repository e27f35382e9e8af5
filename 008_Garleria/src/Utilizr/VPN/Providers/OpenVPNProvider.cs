using System;

namespace Utilizr.VPN.Providers
{
    public class OpenVpnProviderConfig
    {
        public Func<string> ConfigFileHandler { get; private set; }

        /// <summary>
        /// This is the only way to build an instance, so ConfigFileHandler is set once and never
        /// changed.
        /// </summary>
        public static OpenVpnProviderConfig FromConfigFileHandler(Func<string> configFileHandler)
        {
            return new OpenVpnProviderConfig { ConfigFileHandler = configFileHandler };
        }
    }

    public class OpenVPNProvider : IVPNProvider
    {
        private readonly OpenVpnProviderConfig _config;
        private readonly AbstractOpenVPNHelper _helper;

        public OpenVPNProvider(OpenVpnProviderConfig config, AbstractOpenVPNHelper helper)
        {
            _config = config;
            _helper = helper;
        }

        /// <summary>
        /// VPNController keys providers by this value, so only one OpenVPN provider can be
        /// registered.
        /// </summary>
        public ConnectionType ConnectionType => ConnectionType.OPENVPN;
    }
}
