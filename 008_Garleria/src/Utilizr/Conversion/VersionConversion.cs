using System;

namespace Utilizr.Conversion
{
    public static class VersionConversion
    {
        /// <summary>
        /// Throws on null or malformed text; needs two to four numeric parts.
        /// </summary>
        public static Version ToVersion(this string text)
        {
            return Version.Parse(text);
        }
    }
}
