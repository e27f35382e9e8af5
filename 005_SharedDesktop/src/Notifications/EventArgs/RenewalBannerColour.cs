namespace SharedDesktop.Notifications.EventArgs
{
    /// <summary>
    /// Colour of the banner of a renewal toast.
    /// </summary>
    public enum RenewalBannerColour
    {
        Default,
    }
}
