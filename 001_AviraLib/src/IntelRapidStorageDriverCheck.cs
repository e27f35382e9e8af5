using System;
using System.IO;
using System.Linq;

namespace AviraLib
{
    public static class IntelRapidStorageDriverCheck
    {
        private static readonly string[] DriverFiles = { "iaStorA.sys", "iaStorAC.sys", "iaStorAVC.sys" };

        /// <summary>
        /// Checks the listed driver files in order under the system drivers folder. driverPath is
        /// null when none exists.
        /// </summary>
        public static bool HasConflictingDriver(out string driverPath)
        {
            string drivers = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "drivers");
            driverPath = DriverFiles.Select(f => Path.Combine(drivers, f)).FirstOrDefault(File.Exists);
            return driverPath != null;
        }
    }
}
