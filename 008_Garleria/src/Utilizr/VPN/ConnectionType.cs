namespace Utilizr.VPN
{
    public enum ConnectionType
    {
        OPENVPN,
        RAS_IKEV2,
        /// <summary>
        /// Alias of RAS_IKEV2: both names share one value and compare equal.
        /// </summary>
        IKEv2 = RAS_IKEV2,
    }
}
