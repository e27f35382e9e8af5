namespace SharedDesktop.Notifications.EventArgs
{
    /// <summary>
    /// Default is the only member and also the zero value.
    /// </summary>
    public enum DefaultNotificationForeground
    {
        Default,
    }
}
