namespace GUI.Win.Notifications.LightBox.App
{
    /// <summary>
    /// A row of the cookie viewer's flat list: a host group or one of its cookies.
    /// </summary>
    public interface ICookieViewerItem
    {
    }
}
