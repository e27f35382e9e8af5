// Stand-in for a table of hidden strings: the real values are not known here and are not
// decoded, so every member returns its own name.
namespace GUI.Win
{
    public static class SharedDesktopStrings
    {
        public const string Cancel = nameof(Cancel);
        public const string ClientClosingUiActionExit = nameof(ClientClosingUiActionExit);
        public const string ClientClosingUiActionHide = nameof(ClientClosingUiActionHide);
        public const string Exit = nameof(Exit);
        public const string ExitAppConfirmationMessage = nameof(ExitAppConfirmationMessage);
        public const string ExitAppConfirmationTitle = nameof(ExitAppConfirmationTitle);
        public const string Hide = nameof(Hide);
        public const string HideUserInterfaceConfirmationTitle = nameof(HideUserInterfaceConfirmationTitle);
        public const string HideUserInterfaceMessage = nameof(HideUserInterfaceMessage);
        public const string UseMyselectionAlways = nameof(UseMyselectionAlways);
    }
}
