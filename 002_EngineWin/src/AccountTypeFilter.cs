namespace Engine.Win
{
    public enum AccountTypeFilter
    {
        ANY,
        PAID,
        FREE,
        TRIAL,
        FREE_OR_TRIAL,
        FreeAndPaid,
        /// <summary>
        /// All is an alias of ANY, and both have the value zero.
        /// </summary>
        All = ANY,
    }
}
