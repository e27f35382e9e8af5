namespace SharedDesktop
{
    public enum WebshieldUserMode
    {
        /// <summary>
        /// Default is the zero value and the default in Settings.
        /// </summary>
        Default,
        On,
        Off,
    }
}
