namespace SharedDesktop
{
    /// <summary>
    /// What closing the client window does. Settings defaults to Hide.
    /// </summary>
    public enum ClientWindowClosingAction
    {
        Hide,
        Exit
    }
}
