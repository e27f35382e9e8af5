using System;
using System.IO;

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

        private static string Folder(string name)
        {
            string path = Path.Combine(DirectoryRootPath, name);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
