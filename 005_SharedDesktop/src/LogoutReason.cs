namespace SharedDesktop
{
    public enum LogoutReason
    {
        User,
        /// <summary>
        /// Used when the API rejects the credentials while the user is logged in.
        /// </summary>
        APIError,
    }
}
