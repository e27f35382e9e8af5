using System;
using System.IO;
using System.Linq;

namespace AviraLib
{
    /// <summary>
    /// The on-access driver cannot work beside Intel Rapid Storage Technology's storage driver.
    /// </summary>
    public static class IntelRapidStorageDriverCheck
    {
        private static readonly string[] DriverFiles = { "iaStorA.sys", "iaStorAC.sys", "iaStorAVC.sys" };

        public static bool HasConflictingDriver(out string driverPath)
        {
            string drivers = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "drivers");
            driverPath = DriverFiles.Select(f => Path.Combine(drivers, f)).FirstOrDefault(File.Exists);
            return driverPath != null;
        }
    }
}
