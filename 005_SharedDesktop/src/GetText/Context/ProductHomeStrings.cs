// Stand-in for a table of hidden strings: the real values are not known here and are not
// decoded, so every member returns its own name.
namespace GetText.Context
{
    public static class ProductHomeStrings
    {
        public const string FriendsAndFamilyText1 = nameof(FriendsAndFamilyText1);
        public const string FriendsAndFamilyText2 = nameof(FriendsAndFamilyText2);
        public const string FriendsAndFamilyText3 = nameof(FriendsAndFamilyText3);
        public const string FriendsAndFamilyTitle = nameof(FriendsAndFamilyTitle);
    }
}
