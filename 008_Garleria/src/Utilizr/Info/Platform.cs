using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Microsoft.Win32;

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

        public static OperatingSystem OSVersion
        {
            get
            {
                var v = WindowsVersion;
                if (v == null || v < new Version(5, 0))
                    return OperatingSystem.Unknown;
                if (v < new Version(5, 1))
                    return OperatingSystem.Windows2000;
                if (v < new Version(6, 0))
                    return OperatingSystem.WindowsXP_Vista;
                if (v < new Version(6, 1))
                    return OperatingSystem.WindowsVista_7;
                if (v < new Version(6, 2))
                    return OperatingSystem.Windows7_8;
                if (v < new Version(10, 0))
                    return OperatingSystem.Windows8_10;
                return OperatingSystem.Windows10;
            }
        }

        public static string OSVersionHuman => $"{OSVersion} ({Environment.OSVersion.VersionString}, {(Is64BitOS ? 64 : 32)}-bit)";

        public static IEnumerable<string> DotNetFrameworksInstalled
        {
            get
            {
                using (var ndp = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP"))
                    return ndp?.GetSubKeyNames().Where(n => n.StartsWith("v")).ToList() ?? new List<string>();
            }
        }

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
