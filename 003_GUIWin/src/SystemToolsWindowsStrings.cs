// Stand-in for a table of hidden strings: the real values are not known here and are not
// decoded, so every member returns its own name.
namespace GUI.Win
{
    public static class SystemToolsWindowsStrings
    {
        public const string ButtonSave = nameof(ButtonSave);
        public const string WindowPamCookieDescription = nameof(WindowPamCookieDescription);
        public const string WindowPamCookieHeader = nameof(WindowPamCookieHeader);
    }
}
