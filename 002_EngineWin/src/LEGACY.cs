// Stand-in for a table of hidden strings: the real values are not known here and are not
// decoded, so every member returns its own name.
namespace Engine.Win
{
    public static class LEGACY
    {
        public const string ANTI_VIRUS_SCANNING = nameof(ANTI_VIRUS_SCANNING);

        public static class SystemScan
        {
            public const string FAST_CHECK = nameof(FAST_CHECK);
            public const string DEEP_CHECK = nameof(DEEP_CHECK);
            public const string CUSTOM_FOLDER = nameof(CUSTOM_FOLDER);
        }
    }
}
