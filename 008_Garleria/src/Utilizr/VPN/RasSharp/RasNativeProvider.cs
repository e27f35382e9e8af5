namespace Utilizr.VPN.RasSharp
{
    public class RasNativeProvider : IVPNProvider
    {
        public RasNativeProvider(string entryName)
        {
            EntryName = entryName;
        }

        public string EntryName { get; }

        /// <summary>
        /// Registers under RAS_IKEV2, which the IKEv2 alias also names.
        /// </summary>
        public ConnectionType ConnectionType => ConnectionType.RAS_IKEV2;
    }
}
