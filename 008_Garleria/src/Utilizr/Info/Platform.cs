using System;
using System.Management;

namespace Utilizr.Info
{
    public static class Platform
    {
        public static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        public static bool IsMac => Environment.OSVersion.Platform == PlatformID.MacOSX;

        public static bool IsAndroid => false;

        public static bool IsIOS => false;

        public static bool Is64BitOS => Environment.Is64BitOperatingSystem;

        private static Version WindowsVersion => IsWindows ? Environment.OSVersion.Version : null;

        public static bool IsXPOrLower => WindowsVersion != null && WindowsVersion < new Version(6, 0);

        public static bool IsVistaAndLower => WindowsVersion != null && WindowsVersion < new Version(6, 1);

        public static bool IsVistaAndHigher => WindowsVersion != null && WindowsVersion >= new Version(6, 0);

        public static bool IsWin7OrHigher => WindowsVersion != null && WindowsVersion >= new Version(6, 1);

        public static bool IsWin8AndHigher => WindowsVersion != null && WindowsVersion >= new Version(6, 2);

        public static bool IsRS5OrHigher => WindowsVersion != null && WindowsVersion >= new Version(10, 0, 17763);

        public static ulong? Ram
        {
            get
            {
                using (var searcher = new ManagementObjectSearcher("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem"))
                {
                    foreach (var item in searcher.Get())
                        return Convert.ToUInt64(item["TotalPhysicalMemory"]);
                }
                return null;
            }
        }
    }
}
