using System;

namespace Utilizr.VPN
{
    /// <summary>
    /// A host the kill switch lets through while engaged.
    /// </summary>
    [Serializable]
    public class HostEntry
    {
    }

    /// <summary>
    /// An address range the kill switch lets through while engaged.
    /// </summary>
    [Serializable]
    public struct ADDR_AND_MASK
    {
    }
}
