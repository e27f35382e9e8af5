namespace Engine.Win.WIFIWatcher
{
    /// <summary>
    /// Handler signature that passes the NetworkItem for a detected Wi-Fi connection.
    /// </summary>
    public delegate void WifiConnectionDetected(object sender, NetworkItem item);
}
