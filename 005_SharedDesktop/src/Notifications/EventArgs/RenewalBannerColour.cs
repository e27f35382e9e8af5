namespace SharedDesktop.Notifications.EventArgs
{
    public enum RenewalBannerColour
    {
        Default,
    }
}
