/*
 * Wraps an available-network record, exposing its decoded SSID and whether security is enabled.
 */
namespace Engine.Win.WIFIWatcher
{
    public class NetworkItem
    {
        public string SSID => WifiWatcher.GetSSID(NetworkInfo.dot11Ssid);
        public bool SecureConnection => NetworkInfo.securityEnabled;
        public Wlan.WlanAvailableNetwork NetworkInfo { get; set; }
    }
}
