using System;

namespace Utilizr
{
    public static class StringEx
    {
        public static bool IsNullOrEmpty(this string s) => string.IsNullOrEmpty(s);

        public static bool IsNotNullOrEmpty(this string s) => !string.IsNullOrEmpty(s);

        public static bool IsNullOrWhitespace(this string s) => string.IsNullOrWhiteSpace(s);

        /// <summary>
        /// True for a high surrogate without a following low surrogate, or for a lone low
        /// surrogate. Null counts as valid.
        /// </summary>
        public static bool HasInvalidSurrogatePair(this string s)
        {
            if (s == null)
                return false;

            for (int i = 0; i < s.Length; i++)
            {
                if (char.IsHighSurrogate(s[i]))
                {
                    if (i + 1 >= s.Length || !char.IsLowSurrogate(s[i + 1]))
                        return true;
                    // Skips the low half of a valid pair so it is not read as a lone low
                    // surrogate.
                    i++;
                }
                else if (char.IsLowSurrogate(s[i]))
                {
                    return true;
                }
            }
            return false;
        }

        public static string ExpandVars(string s) => Environment.ExpandEnvironmentVariables(s);

        /// <summary>
        /// Removes every trailing repeat, so TrimEnd("a.b.b", ".b") gives "a". An empty suffix
        /// would match forever, so it returns source unchanged.
        /// </summary>
        public static string TrimEnd(string source, string suffix)
        {
            if (source == null || string.IsNullOrEmpty(suffix))
                return source;

            while (source.EndsWith(suffix, StringComparison.Ordinal))
                source = source.Substring(0, source.Length - suffix.Length);
            return source;
        }
    }
}
