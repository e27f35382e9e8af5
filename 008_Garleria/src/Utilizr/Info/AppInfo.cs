using System;
using System.IO;
using System.IO.Compression;

namespace Utilizr.Info
{
    public enum AppInfoRoot
    {
        ProgramData,
        LocalAppData,
    }

    public static class AppInfo
    {
        public static AppInfoRoot DirectoryRoot { get; set; } = AppInfoRoot.LocalAppData;

        public static string AppName { get; set; } = "Security";

        public static string AppDirectory => AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);

        public static string DirectoryRootPath => Path.Combine(Environment.GetFolderPath(
            DirectoryRoot == AppInfoRoot.ProgramData
                ? Environment.SpecialFolder.CommonApplicationData
                : Environment.SpecialFolder.LocalApplicationData), AppName);

        public static string DataDirectory => Folder("data");

        public static string LogDirectory => Folder("logs");

        public static string UpdatesDirectory => Folder("updates");

        public static string CacheDir => Folder("cache");

        public static string QueueDirectory => Folder("queue");

        /// <summary>
        /// Writes the log folder, under "logs", and the additional files into one zip.
        /// </summary>
        public static void ZipLogs(string zipPath, AdditionalItem[] additionalLogs, AdditionalItem[] additionalItems)
        {
            using (var zip = new Ionic.Zip.ZipFile())
            {
                zip.AddDirectory(LogDirectory, "logs");
                foreach (var item in additionalLogs)
                    zip.AddFile(item.Path, item.PathInArchive ?? "logs");
                foreach (var item in additionalItems)
                    zip.AddFile(item.Path, item.PathInArchive ?? "");
                zip.Save(zipPath);
            }
        }

        /// <summary>
        /// Unpacks each gzip-compressed log in the folder beside it.
        /// </summary>
        public static bool DecompressCurrentLogs(string logDirectory)
        {
            foreach (var file in Directory.GetFiles(logDirectory, "*.gz"))
            {
                using (var input = new GZipStream(File.OpenRead(file), CompressionMode.Decompress))
                using (var output = File.Create(file.Substring(0, file.Length - 3)))
                    input.CopyTo(output);
            }
            return true;
        }

        private static string Folder(string name)
        {
            string path = Path.Combine(DirectoryRootPath, name);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
