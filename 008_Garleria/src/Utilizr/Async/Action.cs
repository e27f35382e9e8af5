namespace Utilizr.Async
{
    /// <summary>
    /// Work with no arguments and no result, as handed to AsyncHelper and RateLimiter.
    /// </summary>
    public delegate void Action();
}
