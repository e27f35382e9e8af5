using System.Collections.Generic;
using System.IO;

namespace Utilizr.FileSystem
{
    /// <summary>
    /// Folder listing and removal.
    /// </summary>
    public static class FileSystem
    {
        /// <summary>
        /// Deletes the folder and all it holds, read-only files included. A missing folder is
        /// nothing to do.
        /// </summary>
        public static void RemoveTree(string dir)
        {
            if (!Directory.Exists(dir))
                return;

            foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                File.SetAttributes(file, FileAttributes.Normal);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The full paths of the folders directly inside dir.
        /// </summary>
        public static IList<string> GetChildFolders(string dir) => Directory.GetDirectories(dir);

        /// <summary>
        /// The full paths of the files directly inside dir.
        /// </summary>
        public static IList<string> GetChildFiles(string dir) => Directory.GetFiles(dir);
    }
}
