// Stand-in for a table of hidden strings: the real values are not known here and are not
// decoded, so every member returns its own name.
namespace GetText.Context
{
    public static class priv
    {
        public static class Strings
        {
            public const string menu_name_go_premium = nameof(menu_name_go_premium);
        }
    }
}
