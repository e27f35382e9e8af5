namespace Engine.Win
{
    /// <summary>
    /// Which accounts an analytics event is sent for.
    /// </summary>
    public enum AccountTypeFilter
    {
        ANY,
        PAID,
        FREE,
        TRIAL,
        FREE_OR_TRIAL,
    }
}
