namespace SharedDesktop
{
    /// <summary>
    /// The user's choice for the web shield; Default leaves it to the install options.
    /// </summary>
    public enum WebshieldUserMode
    {
        Default,
        On,
        Off,
    }
}
