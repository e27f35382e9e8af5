namespace Utilizr.VPN
{
    /// <summary>
    /// One way of making a VPN connection.
    /// </summary>
    public interface IVPNProvider
    {
        ConnectionType ConnectionType { get; }
    }
}
