// Stand-in for a table of hidden strings: the real values are not known here and are not
// decoded, so every member returns its own name.
namespace GUI.Win
{
    public static class BitmapPaths
    {
        public const string AT_IObit = nameof(AT_IObit);
        public const string AT_TotalAdBlock = nameof(AT_TotalAdBlock);
        public const string DataBreachChecker = nameof(DataBreachChecker);
        public const string MobileSecurity = nameof(MobileSecurity);
        public const string PT_Browsers = nameof(PT_Browsers);
        public const string PT_Junk = nameof(PT_Junk);
        public const string PT_PrivatePlus = nameof(PT_PrivatePlus);
    }
}
