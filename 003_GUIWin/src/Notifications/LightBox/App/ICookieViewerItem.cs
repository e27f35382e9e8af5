namespace GUI.Win.Notifications.LightBox.App
{
    /// <summary>
    /// Marker interface with no members; it only tags cookie viewer items.
    /// </summary>
    public interface ICookieViewerItem
    {
    }
}
