// Stand-in for a table of hidden strings: the real values are not known here and are not
// decoded, so every member returns its own name.
namespace GUI.Win
{
    /// <summary>
    /// Every value is its own member name via nameof, so quarantine_nav_item_title holds
    /// "quarantine_nav_item_title". Renaming a member also changes its value. Because these are
    /// const, assemblies compiled against them keep the old value until they are rebuilt.
    /// </summary>
    public static class Loc
    {
        public const string delete = nameof(delete);
        public const string item_count = nameof(item_count);
        public const string quarantine_confirm_delete_header = nameof(quarantine_confirm_delete_header);
        public const string quarantine_confirm_delete_message = nameof(quarantine_confirm_delete_message);
        public const string quarantine_confirm_restore_button = nameof(quarantine_confirm_restore_button);
        public const string quarantine_confirm_restore_header = nameof(quarantine_confirm_restore_header);
        public const string quarantine_confirm_restore_message = nameof(quarantine_confirm_restore_message);
        public const string quarantine_delete_button = nameof(quarantine_delete_button);
        public const string quarantine_info_tooltip = nameof(quarantine_info_tooltip);
        public const string quarantine_nav_item_drop_down_message = nameof(quarantine_nav_item_drop_down_message);
        public const string quarantine_nav_item_title = nameof(quarantine_nav_item_title);
        public const string quarantine_no_items_message = nameof(quarantine_no_items_message);
        public const string quarantine_progress_title_item_count = nameof(quarantine_progress_title_item_count);
        public const string quarantine_progress_title_item_deleting = nameof(quarantine_progress_title_item_deleting);
        public const string quarantine_progress_title_item_loading = nameof(quarantine_progress_title_item_loading);
        public const string quarantine_progress_title_item_restoring = nameof(quarantine_progress_title_item_restoring);
        public const string quarantine_progress_title_no_items = nameof(quarantine_progress_title_no_items);
        public const string quarantine_restore_button = nameof(quarantine_restore_button);
    }
}
