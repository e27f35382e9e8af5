// Stand-in for the VPN kill switch of Utilizr.VPN, which blocks all traffic but the VPN's through
// Windows Filtering Platform rules (Windows itself, absent here). It keeps, machine-wide as
// firewall rules are, whether it is engaged.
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

    [Serializable]
    public struct ADDR_AND_MASK
    {
    }

    public class Killswitch
    {
        private static readonly object LOCK = new object();
        private static string _engagedBy;

        public Killswitch(string name)
        {
        }

        public void Engage(HostEntry[] hostEntries, ADDR_AND_MASK[] remoteAddrs, ADDR_AND_MASK[] localAddrs, bool persistReboot, string ruleName)
        {
            lock (LOCK)
            {
                _engagedBy = ruleName;
            }
        }

        public void Disengage()
        {
            lock (LOCK)
            {
                _engagedBy = null;
            }
        }

        public bool IsEngaged()
        {
            lock (LOCK)
                return _engagedBy != null;
        }
    }
}
