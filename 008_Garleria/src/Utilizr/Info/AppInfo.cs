using System;
using System.IO;

namespace Utilizr.Info
{
    public enum AppInfoRoot
    {
        /// <summary>The machine-wide data folder, shared by every user.</summary>
        ProgramData,
        /// <summary>The current user's local data folder.</summary>
        LocalAppData,
    }

    /// <summary>
    /// Where the application lives and keeps its files: every data folder sits under
    /// DirectoryRoot/AppName.
    /// </summary>
    public static class AppInfo
    {
        public static AppInfoRoot DirectoryRoot { get; set; } = AppInfoRoot.LocalAppData;

        public static string AppName { get; set; } = "Security";

        /// <summary>
        /// The folder that holds the running program.
        /// </summary>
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
