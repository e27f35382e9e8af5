using System;
using System.Linq;

namespace GUI.Win.Util
{
    // Command-line switches of the app.
    public static class Switches
    {
        public const string PASSWORD_EXTENSION = "/pwdext";

        /// <summary>
        /// GetCommandLineArgs includes the executable path, and a match anywhere counts, ignoring
        /// case.
        /// </summary>
        public static bool IsPasswordExtension => Environment.GetCommandLineArgs().Any(a => string.Equals(a, PASSWORD_EXTENSION, StringComparison.OrdinalIgnoreCase));
    }
}
