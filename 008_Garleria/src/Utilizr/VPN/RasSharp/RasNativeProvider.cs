namespace Utilizr.VPN.RasSharp
{
    /// <summary>
    /// IKEv2 connections made through the RAS phone-book entry of the given name.
    /// </summary>
    public class RasNativeProvider : IVPNProvider
    {
        public RasNativeProvider(string entryName)
        {
            EntryName = entryName;
        }

        public string EntryName { get; }

        public ConnectionType ConnectionType => ConnectionType.RAS_IKEV2;
    }
}
