using System.Collections.Generic;
using System.IO;

namespace Utilizr.FileSystem
{
    public static class FileSystem
    {
        public static void RemoveTree(string dir)
        {
            if (!Directory.Exists(dir))
                return;

            // Attributes are reset first because Directory.Delete fails on read-only files.
            foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                File.SetAttributes(file, FileAttributes.Normal);
            Directory.Delete(dir, true);
        }

        public static IList<string> GetChildFolders(string dir) => Directory.GetDirectories(dir);

        public static IList<string> GetChildFiles(string dir) => Directory.GetFiles(dir);
    }
}
