namespace Utilizr.VPN
{
    public interface IVPNProvider
    {
        /// <summary>
        /// Must be unique among the providers given to one VPNController, which keys them by this
        /// value.
        /// </summary>
        ConnectionType ConnectionType { get; }
    }
}
