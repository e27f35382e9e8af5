namespace AviraLib
{
    /// <summary>
    /// Kept as constants so callers compare the same spellings.
    /// </summary>
    public static class DriverNames
    {
        public const string AVIRA = "Avira";
        public const string INTEL = "Intel Rapid Storage";
        public const string BDFILTER = "bdfilter";
        public const string BDFILTER_LLPO = "bdfilterllpo";
    }
}
