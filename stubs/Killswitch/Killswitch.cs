// Stand-in for the VPN kill switch of Utilizr.VPN, which blocks all traffic but the VPN's through
// Windows Filtering Platform rules (Windows itself, absent here). It keeps, machine-wide as
// firewall rules are, whether it is engaged and what it was told to let through.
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
            Name = name;
        }

        public string Name { get; }

        public static HostEntry[] AllowedHosts { get; private set; }

        public static ADDR_AND_MASK[] AllowedRemote { get; private set; }

        public static ADDR_AND_MASK[] AllowedLocal { get; private set; }

        public static bool PersistsReboot { get; private set; }

        public void Engage(HostEntry[] hostEntries, ADDR_AND_MASK[] remoteAddrs, ADDR_AND_MASK[] localAddrs, bool persistReboot, string ruleName)
        {
            lock (LOCK)
            {
                _engagedBy = ruleName;
                AllowedHosts = hostEntries;
                AllowedRemote = remoteAddrs;
                AllowedLocal = localAddrs;
                PersistsReboot = persistReboot;
            }
        }

        public void Disengage()
        {
            lock (LOCK)
            {
                _engagedBy = null;
                AllowedHosts = null;
                AllowedRemote = AllowedLocal = null;
                PersistsReboot = false;
            }
        }

        public bool IsEngaged()
        {
            lock (LOCK)
                return _engagedBy != null;
        }
    }
}
