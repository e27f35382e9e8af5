using System;
using System.Collections.Generic;

namespace Utilizr.FileSystem
{
    /// <summary>
    /// Names and command lines of startup programs, compared and cut without their executable
    /// extension.
    /// </summary>
    public static class ExecutableExtensionRemover
    {
        /// <summary>
        /// Extensions of files that Windows runs or opens at startup, with the dot; the order is the
        /// order they are tried in.
        /// </summary>
        public static readonly IList<string> FileExtensions = new List<string>
        {
            ".exe", ".lnk", ".bat", ".cmd", ".com", ".vbs", ".js",
        }.AsReadOnly();

        /// <summary>
        /// The program part of a command line: the quoted text if it starts with a quote, else the
        /// text up to the first executable extension that ends a word (so an unquoted path with
        /// spaces stays whole), else the text up to the first space.
        /// </summary>
        public static string GetExecutablePathWithoutArguments(string commandLine)
        {
            if (commandLine == null)
                return null;

            string text = commandLine.Trim();
            if (text.StartsWith("\""))
            {
                int close = text.IndexOf('"', 1);
                return close < 0 ? text.Substring(1) : text.Substring(1, close - 1);
            }

            int end = -1;
            foreach (var ext in FileExtensions)
            {
                int from = 0;
                int at;
                while ((at = text.IndexOf(ext, from, StringComparison.OrdinalIgnoreCase)) >= 0)
                {
                    int after = at + ext.Length;
                    if (after == text.Length || char.IsWhiteSpace(text[after]))
                    {
                        if (end < 0 || after < end)
                            end = after;
                        break;
                    }
                    from = at + 1;
                }
            }
            if (end >= 0)
                return text.Substring(0, end);

            int space = text.IndexOf(' ');
            return space < 0 ? text : text.Substring(0, space);
        }

        /// <summary>
        /// True when the names are the same, ignoring case and one executable extension at the
        /// end of either ("Tool" matches "tool.exe").
        /// </summary>
        public static bool NamesMatchWithoutExecutableExtension(string name1, string name2)
        {
            return string.Equals(RemoveExtension(name1), RemoveExtension(name2), StringComparison.OrdinalIgnoreCase);
        }

        private static string RemoveExtension(string name)
        {
            if (name == null)
                return null;

            foreach (var ext in FileExtensions)
            {
                if (name.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
                    return name.Substring(0, name.Length - ext.Length);
            }
            return name;
        }
    }
}
