namespace SharedDesktop.Model
{
    public enum UrlCategory
    {
        /// <summary>
        /// None is the zero value.
        /// </summary>
        None,
        Adult,
        Gambling,
        Proxies,
        HateSpeech,
        Movies,
        LowTrust,
        Default,
        Crypto,
        FileSharing,
    }
}
