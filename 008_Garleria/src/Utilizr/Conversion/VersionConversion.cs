using System;

namespace Utilizr.Conversion
{
    public static class VersionConversion
    {
        /// <summary>
        /// Reads "major.minor[.build[.revision]]"; throws FormatException or ArgumentException on
        /// anything else.
        /// </summary>
        public static Version ToVersion(this string text)
        {
            return Version.Parse(text);
        }
    }
}
