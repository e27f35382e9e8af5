using System.IO;
using System.Linq;

namespace Utilizr.FileSystem
{
    public static class PathHelper
    {
        public static string Combine(string path1, string path2, params string[] paths)
        {
            return Path.Combine(new[] { path1, path2 }.Concat(paths).ToArray());
        }

        public static string GetFileName(string path)
        {
            if (path == null)
                return null;
            // Splits on both slash kinds; with no separator the whole string is returned.
            return path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1);
        }
    }
}
