// Stand-in for a table of hidden strings: the real values are not known here and are not
// decoded, so every member returns its own name.
namespace Utilizr.Globalization
{
    public static class Lang
    {
        public const string _0i = nameof(_0i);
        public const string FailedToSaveStartupItems = nameof(FailedToSaveStartupItems);
        public const string JStartupProgramData_JStartupProgramData_ToString = nameof(JStartupProgramData_JStartupProgramData_ToString);
        public const string StartupPrograms = nameof(StartupPrograms);
        public const string StartupState_json = nameof(StartupState_json);
    }
}
