namespace SharedDesktop
{
    /// <summary>
    /// Why the app signed out.
    /// </summary>
    public enum LogoutReason
    {
        User,
        APIError,
    }
}
