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
