// Stand-in for a table of hidden strings: the real values are not known here and are not
// decoded, so every member returns its own name.
namespace HO
{
    public static class ContextMenu
    {
        public const string Command = nameof(Command);
        public const string CommandStateSync = nameof(CommandStateSync);
        public const string Empty = nameof(Empty);
        public const string Folder = nameof(Folder);
        public const string Icon = nameof(Icon);
        public const string Impartial = nameof(Impartial);
        public const string LegacyBaseRegKeyDrive = nameof(LegacyBaseRegKeyDrive);
        public const string LegacyBaseRegKeyFolder = nameof(LegacyBaseRegKeyFolder);
        public const string LegacyBaseRegKeyJapFile = nameof(LegacyBaseRegKeyJapFile);
        public const string MultiSelectModel = nameof(MultiSelectModel);
        public const string Position = nameof(Position);
        public const string ProtectedExecutableArguments = nameof(ProtectedExecutableArguments);
        public const string QuotationMark = nameof(QuotationMark);
        public const string SubCommands = nameof(SubCommands);
    }
}
