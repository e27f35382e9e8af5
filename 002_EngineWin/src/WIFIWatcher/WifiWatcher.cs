/*
 * Watches Wi-Fi connections and raises ConnectionDetected once for each SSID that newly appears
 * among the networks the machine is connected to. Every network address change runs Update, which
 * takes a lock and collects each interface's connected networks from the WlanClient. Update
 * compares them by SSID with the previous snapshot in _connections, raises the event for the new
 * ones, and then replaces the snapshot, which also backs IsWifiSecure.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using Utilizr.Async;
using Utilizr.Logging;
using Utilizr.Logging.Loggers;

namespace Engine.Win.WIFIWatcher
{
    public class WifiWatcher
    {
        /// <summary>
        /// Depths 0 to 9 run, so an invalid-handle error leads to at most ten attempts in a row.
        /// </summary>
        public const int MAX_UPDATE_CALL_DEPTH = 10;
        List<NetworkInterface> _wirelessAdapters = new List<NetworkInterface>();
        WlanClient _wlanClient;
        List<Wlan.WlanAvailableNetwork> _connections = new List<Wlan.WlanAvailableNetwork>();
        readonly object _updateLock = new object();
        public event WifiConnectionDetected ConnectionDetected;

        List<NetworkInterface> WirelessAdapters
        {
            get
            {
                GetWirelessAdaptorsList();
                return _wirelessAdapters;
            }
        }

        Logger _logger = Log.GetLogger("WifiWatcher");

        public WifiWatcher()
        {
            SetUp();
            // The event has no subscribers during construction, so this first Update only fills
            // _connections with networks already connected.
            Update();
        }

        void SetUp()
        {
            NetworkChange.NetworkAddressChanged += (sender, e) => Update();
        }

        void Update(int depth = 0)
        {
            if (depth >= MAX_UPDATE_CALL_DEPTH)
                return;
            // Serialises updates from address-change notifications; the recursive retry re-enters
            // the lock on the same thread, which Monitor allows.
            lock (_updateLock)
            {
                try
                {
                    if (_wlanClient == null)
                        _wlanClient = new WlanClient();
                    var current = GetWifiConnections();
                    // New networks are those whose SSID is absent from the previous snapshot, e.g.
                    // previous {A} and current {A, B} raises only B.
                    var connected = current.Where(m => !_connections.Any(a => GetSSID(m.dot11Ssid) == GetSSID(a.dot11Ssid))).ToList();
                    if (connected.Count > 0)
                    {
                        foreach (var nw in connected)
                        {
                            var item = new NetworkItem() {NetworkInfo = nw};
                            log("Found network = " + GetSSID(nw.dot11Ssid));
                            OnConnectionDetected(item);
                        }
                    }

                    // Replaced only after a run without exceptions, so a failed update keeps the
                    // old snapshot.
                    _connections = current;
                }
                catch (Win32Exception ex)
                {
                    // For code 6, which the log treats as an invalid handle, the client is dropped
                    // and a retry one depth deeper builds a new one after a one-second pause.
                    if (ex.NativeErrorCode == 6)
                    {
                        log("Invalid handle received... resetting..");
                        _wlanClient = null;
                        Sleeper.Sleep(1000);
                        Update(depth: ++depth);
                    }
                    else if(ex.NativeErrorCode == 1062)
                    {
                        log("WLAN autoconfig service not running");
                    }
                    else
                    {
                        log(ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    log(ex.Message);
                }
            }
        }

        void GetWirelessAdaptorsList()
        {
            _wirelessAdapters.Clear();
            foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    _wirelessAdapters.Add(adapter);
                    log($"Wifi Adapter {adapter.Name} State: {adapter.OperationalStatus}");
                }
            }

            if (_wirelessAdapters.Count == 0)
            {
                Console.WriteLine("No Wifi Adapters installed");
            }
        }

        List<Wlan.WlanAvailableNetwork> GetWifiConnections()
        {
            List<Wlan.WlanAvailableNetwork> connectedNetworks = new List<Wlan.WlanAvailableNetwork>();
            foreach (var item in _wlanClient.Interfaces)
            {
                // Collapses entries that share an SSID to the one whose profileName sorts highest
                // as a string.
                foreach (var cn in item.GetAvailableNetworkList(0).GroupBy(w => GetSSID(w.dot11Ssid)).Select(g => g.OrderByDescending(i => i.profileName).First()).ToArray())
                {
                    bool connected;
                    try
                    {
                        // Any exception while reading the current connection counts as not
                        // connected.
                        connected = item.CurrentConnection.profileName == GetSSID(cn.dot11Ssid);
                    }
                    catch
                    {
                        connected = false;
                    }

                    if (connected)
                    {
                        connectedNetworks.Add(cn);
                    }
                }
            }
            return connectedNetworks;
        }

        void log(string message)
        {
            _logger.Info(message);
        }

        public bool IsWifiAdapterInstalled => WirelessAdapters.Count > 0;
        public bool IsWifiSecure => _connections.Any(a => a.securityEnabled);

        public bool IsWifiEnabledMachine
        {
            get
            {
                // False until Update has created a WlanClient, and again after an invalid-handle
                // reset until a retry succeeds.
                if (_wlanClient == null)
                    return false;
                return WirelessAdapters.Count > 0;
            }
        }

        internal static string GetSSID(Wlan.Dot11Ssid ssid)
        {
            // Decodes only the first SSIDLength bytes of the buffer as ASCII; bytes above 127 come
            // out as '?'.
            return Encoding.ASCII.GetString(ssid.SSID, 0, (int)ssid.SSIDLength);
        }

        protected virtual void OnConnectionDetected(NetworkItem item)
        {
            ConnectionDetected?.Invoke(this, item);
        }
    }
}
