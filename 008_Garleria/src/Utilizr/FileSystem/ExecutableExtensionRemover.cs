using System;
using System.Collections.Generic;

namespace Utilizr.FileSystem
{
    public static class ExecutableExtensionRemover
    {
        public static readonly IList<string> FileExtensions = new List<string>
        {
            ".exe", ".lnk", ".bat", ".cmd", ".com", ".vbs", ".js",
        }.AsReadOnly();

        /// <summary>
        /// Quoted text wins; otherwise the shortest prefix ending in a listed extension followed by
        /// whitespace or the end; otherwise up to the first space.
        /// </summary>
        public static string GetExecutablePathWithoutArguments(string commandLine)
        {
            if (commandLine == null)
                return null;

            string trimmed = commandLine.Trim();
            if (trimmed.StartsWith("\""))
            {
                int close = trimmed.IndexOf('"', 1);
                // An unclosed quote returns the rest of the line.
                return close < 0 ? trimmed.Substring(1) : trimmed.Substring(1, close - 1);
            }

            int end = -1;
            foreach (var ext in FileExtensions)
            {
                int from = 0;
                int at;
                while ((at = trimmed.IndexOf(ext, from, StringComparison.OrdinalIgnoreCase)) >= 0)
                {
                    int after = at + ext.Length;
                    // An extension counts only at a word end, so ".exe" inside "a.exeb" is passed
                    // over.
                    if (after == trimmed.Length || char.IsWhiteSpace(trimmed[after]))
                    {
                        // The earliest end across all extensions wins: "C:\My App\run.exe -x"
                        // gives "C:\My App\run.exe".
                        if (end < 0 || after < end)
                            end = after;
                        break;
                    }
                    from = at + 1;
                }
            }
            if (end >= 0)
                return trimmed.Substring(0, end);

            int space = trimmed.IndexOf(' ');
            return space < 0 ? trimmed : trimmed.Substring(0, space);
        }

        public static bool NamesMatchWithoutExecutableExtension(string name1, string name2)
        {
            // Ignores case; two nulls count as a match.
            return string.Equals(RemoveExtension(name1), RemoveExtension(name2), StringComparison.OrdinalIgnoreCase);
        }

        public static string RemoveExtension(string name)
        {
            if (name == null)
                return null;

            foreach (var ext in FileExtensions)
            {
                // Only the first matching suffix in list order is removed, and only once.
                if (name.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
                    return name.Substring(0, name.Length - ext.Length);
            }
            return name;
        }
    }
}
