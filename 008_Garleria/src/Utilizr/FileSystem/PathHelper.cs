using System.IO;
using System.Linq;

namespace Utilizr.FileSystem
{
    /// <summary>
    /// Path joining and splitting.
    /// </summary>
    public static class PathHelper
    {
        /// <summary>
        /// Joins the parts like Path.Combine. The two fixed parameters let a call pass two parts
        /// and then an array of the rest.
        /// </summary>
        public static string Combine(string path1, string path2, params string[] paths)
        {
            return Path.Combine(new[] { path1, path2 }.Concat(paths).ToArray());
        }

        /// <summary>
        /// The part after the last separator, '\' or '/', so Windows paths split on any platform.
        /// </summary>
        public static string GetFileName(string path)
        {
            if (path == null)
                return null;
            return path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1);
        }
    }
}
