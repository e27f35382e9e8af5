// Stand-in for a table of hidden strings: the real values are not known here and are not
// decoded, so every member returns its own name.
namespace GetText.Context
{
    public static class GuiMain
    {
        public const string normal_onn = nameof(normal_onn);
    }
}
