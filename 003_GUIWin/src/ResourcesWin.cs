// Stand-in for a table of hidden strings: the real values are not known here and are not
// decoded, so every member returns its own name.
namespace GUI.Win
{
    public static class ResourcesWin
    {
        public static class Images
        {
            public const string Addon_ChangePass2 = nameof(Addon_ChangePass2);
            public const string Addon_DarkWeb = nameof(Addon_DarkWeb);
            public const string Addon_HackAlerts = nameof(Addon_HackAlerts);
            public const string Addon_MasterPassword = nameof(Addon_MasterPassword);
            public const string Addon_SecureNotes = nameof(Addon_SecureNotes);
            public const string Addon_VaultHealth = nameof(Addon_VaultHealth);
            public const string IdentityProtection_Background = nameof(IdentityProtection_Background);
            public const string Navigation_IdentityProtection = nameof(Navigation_IdentityProtection);
            public const string Shield_Error = nameof(Shield_Error);
            public const string Shield_Heart = nameof(Shield_Heart);
        }
    }
}
