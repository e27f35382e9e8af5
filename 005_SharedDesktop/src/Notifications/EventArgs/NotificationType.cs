namespace SharedDesktop.Notifications.EventArgs
{
    /// <summary>
    /// Kind of a toast; each kind but Error and Info has a settings switch.
    /// </summary>
    public enum NotificationType
    {
        Error,
        Info,
        Marketing,
        NewFeatureUpsell,
        Antivirus,
        SystemBoost,
        Vpn,
        Renwals,
        PwdVault,
        WebShield,
    }
}
