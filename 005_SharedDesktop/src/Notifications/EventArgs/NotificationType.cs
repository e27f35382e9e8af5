namespace SharedDesktop.Notifications.EventArgs
{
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
