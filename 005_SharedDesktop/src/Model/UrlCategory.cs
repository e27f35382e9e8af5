namespace SharedDesktop.Model
{
    /// <summary>
    /// Category the URL classification gives a site; None for an unclassified one.
    /// </summary>
    public enum UrlCategory
    {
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
