// Stand-in for the Native Wifi API wrapper (WlanClient, Wlan.*) over wlanapi.dll and the WLAN
// AutoConfig service, which do not exist here. The machine has one wireless interface when
// AdapterPresent is set; Join and Leave change the network it is connected to, among the networks
// it sees. The types sit in the namespace their callers use.
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

namespace Engine.Win.WIFIWatcher
{
    public static class Wlan
    {
        public enum WlanGetAvailableNetworkFlags
        {
            IncludeAllAdhocProfiles = 1,
            IncludeAllManualHiddenProfiles = 2,
        }

        public struct Dot11Ssid
        {
            public uint SSIDLength;
            public byte[] SSID;
        }

        public struct WlanAvailableNetwork
        {
            public string profileName;
            public Dot11Ssid dot11Ssid;
            public bool securityEnabled;
        }

        public struct WlanConnectionAttributes
        {
            public string profileName;
        }
    }

    public class WlanClient
    {
        private const int ERROR_INVALID_STATE = 5023;

        private static readonly object LOCK = new object();
        private static readonly List<Wlan.WlanAvailableNetwork> _visible = new List<Wlan.WlanAvailableNetwork>();
        private static string _connectedProfile;

        public static bool AdapterPresent { get; set; }

        /// <summary>
        /// Connects the interface to the network ssid, through a profile of the same name.
        /// </summary>
        public static void Join(string ssid, bool secure)
        {
            lock (LOCK)
            {
                byte[] bytes = Encoding.ASCII.GetBytes(ssid);
                _visible.RemoveAll(n => n.profileName == ssid);
                _visible.Add(new Wlan.WlanAvailableNetwork
                {
                    profileName = ssid,
                    dot11Ssid = new Wlan.Dot11Ssid { SSID = bytes, SSIDLength = (uint)bytes.Length },
                    securityEnabled = secure,
                });
                _connectedProfile = ssid;
            }
        }

        public static void Leave()
        {
            lock (LOCK)
                _connectedProfile = null;
        }

        public class WlanInterface
        {
            public Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags flags)
            {
                lock (LOCK)
                    return _visible.ToArray();
            }

            public Wlan.WlanConnectionAttributes CurrentConnection
            {
                get
                {
                    lock (LOCK)
                    {
                        if (_connectedProfile == null)
                            throw new Win32Exception(ERROR_INVALID_STATE);
                        return new Wlan.WlanConnectionAttributes { profileName = _connectedProfile };
                    }
                }
            }
        }

        public WlanInterface[] Interfaces => AdapterPresent ? new[] { new WlanInterface() } : new WlanInterface[0];
    }
}
