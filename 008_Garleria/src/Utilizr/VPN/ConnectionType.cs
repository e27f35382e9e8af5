namespace Utilizr.VPN
{
    public enum ConnectionType
    {
        OPENVPN,
        RAS_IKEV2,
    }
}
