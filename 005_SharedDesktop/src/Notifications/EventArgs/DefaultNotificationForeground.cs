namespace SharedDesktop.Notifications.EventArgs
{
    /// <summary>
    /// Colour of the subtitle of an actionable toast.
    /// </summary>
    public enum DefaultNotificationForeground
    {
        Default,
    }
}
