// Stand-in for nfapinet, the .NET API of the network filter driver (a kernel device that does not
// exist here). It keeps the registered drivers and the filter rules it is given, and lets a caller
// open TCP connections through Connect: the first rule matching a connection decides whether it is
// handed to the event handler passed to nf_init, as the driver does; a connection no rule matches
// passes unfiltered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace nfapinet
{
    public enum NF_STATUS
    {
        NF_STATUS_SUCCESS = 0,
        NF_STATUS_FAIL = -1,
        NF_STATUS_INVALID_ENDPOINT_ID = -2,
        NF_STATUS_NOT_INITIALIZED = -3,
    }

    public enum NF_FILTERING_FLAG
    {
        NF_ALLOW = 0,
        NF_BLOCK = 1,
        NF_FILTER = 2,
    }

    public enum NF_DIRECTION
    {
        NF_D_IN = 1,
        NF_D_OUT = 2,
        NF_D_BOTH = 3,
    }

    public class NF_RULE
    {
        public int protocol;
        public int direction;
        public ushort ip_family;
        public byte[] remoteIpAddress;
        public byte[] remoteIpAddressMask;
        public uint filteringFlag;
    }

    public class NF_RULE_EX : NF_RULE
    {
        public string processName;
    }

    public struct NF_TCP_CONN_INFO
    {
        public uint filteringFlag;
        public uint processId;
        public int direction;
        public byte[] remoteAddress;
    }

    public interface NF_EventHandler
    {
        void tcpConnected(ulong id, NF_TCP_CONN_INFO pConnInfo);
    }

    public static class NFAPI
    {
        internal class Connection
        {
            public NF_TCP_CONN_INFO Info;
            public bool FilteringDisabled;
            public readonly Dictionary<int, int> Filters = new Dictionary<int, int>();
        }

        private static readonly HashSet<string> _drivers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static readonly List<NF_RULE> _rules = new List<NF_RULE>();
        internal static readonly Dictionary<ulong, Connection> Connections = new Dictionary<ulong, Connection>();
        private static NF_EventHandler _handler;
        private static ulong _lastId;

        public static NF_STATUS nf_registerDriver(string driverName)
        {
            lock (Connections)
                _drivers.Add(driverName);
            return NF_STATUS.NF_STATUS_SUCCESS;
        }

        public static NF_STATUS nf_unRegisterDriver(string driverName)
        {
            lock (Connections)
                return _drivers.Remove(driverName) ? NF_STATUS.NF_STATUS_SUCCESS : NF_STATUS.NF_STATUS_FAIL;
        }

        /// <summary>
        /// Attaches to a registered driver; fails for one that is not registered.
        /// </summary>
        public static NF_STATUS nf_init(string driverName, NF_EventHandler handler)
        {
            lock (Connections)
            {
                if (!_drivers.Contains(driverName))
                    return NF_STATUS.NF_STATUS_FAIL;
                _handler = handler;
                _rules.Clear();
                Connections.Clear();
                return NF_STATUS.NF_STATUS_SUCCESS;
            }
        }

        public static void nf_free()
        {
            lock (Connections)
            {
                _handler = null;
                _rules.Clear();
                Connections.Clear();
            }
        }

        public static void nf_setTCPTimeout(uint timeout)
        {
        }

        public static NF_STATUS nf_addRule(NF_RULE rule, int toHead)
        {
            lock (Connections)
            {
                if (toHead != 0)
                    _rules.Insert(0, rule);
                else
                    _rules.Add(rule);
            }
            return NF_STATUS.NF_STATUS_SUCCESS;
        }

        public static NF_STATUS nf_addRuleEx(NF_RULE_EX rule, int toHead)
        {
            return nf_addRule(rule, toHead);
        }

        public static NF_STATUS nf_tcpDisableFiltering(ulong id)
        {
            lock (Connections)
            {
                if (!Connections.TryGetValue(id, out var connection))
                    return NF_STATUS.NF_STATUS_INVALID_ENDPOINT_ID;
                connection.FilteringDisabled = true;
                return NF_STATUS.NF_STATUS_SUCCESS;
            }
        }

        public static NF_STATUS nf_getTCPConnInfo(ulong id, ref NF_TCP_CONN_INFO pConnInfo)
        {
            lock (Connections)
            {
                if (!Connections.TryGetValue(id, out var connection))
                    return NF_STATUS.NF_STATUS_INVALID_ENDPOINT_ID;
                pConnInfo = connection.Info;
                return NF_STATUS.NF_STATUS_SUCCESS;
            }
        }

        public static ulong Connect(uint processId, string processName, IPEndPoint remote, out bool filtered)
        {
            NF_EventHandler handler;
            var info = new NF_TCP_CONN_INFO
            {
                processId = processId,
                direction = (int)NF_DIRECTION.NF_D_OUT,
                remoteAddress = SocketAddressBytes(remote),
            };
            ulong id;
            lock (Connections)
            {
                if (_handler == null)
                    throw new InvalidOperationException("The filter driver is not initialised.");
                id = ++_lastId;
                var rule = _rules.FirstOrDefault(r => Matches(r, processName, remote));
                info.filteringFlag = rule?.filteringFlag ?? (uint)NF_FILTERING_FLAG.NF_ALLOW;
                filtered = info.filteringFlag == (uint)NF_FILTERING_FLAG.NF_FILTER;
                Connections[id] = new Connection { Info = info, FilteringDisabled = !filtered };
                handler = _handler;
            }

            if (filtered)
                handler.tcpConnected(id, info);
            return id;
        }

        private static bool Matches(NF_RULE rule, string processName, IPEndPoint remote)
        {
            if (rule.protocol != 0 && rule.protocol != (int)ProtocolType.Tcp)
                return false;
            if (rule.direction != 0 && (rule.direction & (int)NF_DIRECTION.NF_D_OUT) == 0)
                return false;
            if (rule is NF_RULE_EX ex && !string.IsNullOrEmpty(ex.processName)
                && !string.Equals(Path.GetFileName(ex.processName), Path.GetFileName(processName), StringComparison.OrdinalIgnoreCase))
                return false;
            if (rule.remoteIpAddress != null)
            {
                if (rule.ip_family != (ushort)remote.AddressFamily)
                    return false;
                byte[] address = remote.Address.GetAddressBytes();
                for (int i = 0; i < rule.remoteIpAddress.Length && i < address.Length; i++)
                {
                    byte mask = rule.remoteIpAddressMask == null ? (byte)0xff : rule.remoteIpAddressMask[i];
                    if ((address[i] & mask) != (rule.remoteIpAddress[i] & mask))
                        return false;
                }
            }
            return true;
        }

        private static byte[] SocketAddressBytes(IPEndPoint remote)
        {
            var buffer = new byte[28];
            var family = (ushort)(remote.AddressFamily == AddressFamily.InterNetworkV6 ? 23 : 2);
            buffer[0] = (byte)family;
            buffer[1] = (byte)(family >> 8);
            buffer[2] = (byte)(remote.Port >> 8);
            buffer[3] = (byte)remote.Port;
            byte[] address = remote.Address.GetAddressBytes();
            Array.Copy(address, 0, buffer, address.Length == 4 ? 4 : 8, address.Length);
            return buffer;
        }
    }
}
