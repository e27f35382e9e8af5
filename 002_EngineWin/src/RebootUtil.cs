/*
 * Marks a pending reboot with a lock file in the data directory. The file is created and queued
 * for deletion at the next restart through MoveFileEx with a null target, so its presence means no
 * reboot has happened since it was made.
 */
using AviraLib;
using System;
using System.IO;
using Utilizr;
using Utilizr.FileSystem;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Windows;
using ho;

namespace Engine.Win
{
    public static class RebootUtil
    {
        static string _lockFile = PathHelper.Combine(AppInfo.DataDirectory, Strings.LOCK_FILE_SETUP);

        /// <summary>
        /// Writes the reboot lock, records that the on-access driver is not installed, and saves
        /// that state; errors are logged, not thrown.
        /// </summary>
        public static void SetDriverUninstalledFlags()
        {
            try
            {
                CreateRebootLockFile();
                Loadable<DriverState>.Instance.OnAccessDriverInstalled = false;
                Loadable<DriverState>.SaveInstance();
            }
            catch (Exception ex)
            {
                Log.Exception(ex, Strings.LINE_INFO_FILE_NAME);
            }
        }
        
        public static void CreateRebootLockFile()
        {
            try
            {
                // The using block disposes the stream at once, so the empty file is not held open.
                using (File.Create(_lockFile))
                {
                }
                RequestLockFileDeleteOnReboot();

                Log.Info(Strings.REBOOT_UTIL, Strings.REBOOT_QUEUED);
            }
            catch (Exception ex)
            {
                Log.Exception(ex, Strings.LINE_INFO_FILE_NAME);
            }
        }

        public static void RequestLockFileDeleteOnReboot()
        {
            try
            {
                Win32.MoveFileExW(_lockFile, null, MoveFileFlags.MOVEFILE_DELAY_UNTIL_REBOOT);
            }
            catch (Exception ex)
            {
                Log.Exception(ex, Strings.LINE_INFO_FILE_NAME);
            }
        }

        public static bool RebootLockExists()
        {
            bool exists = File.Exists(_lockFile);
            if (exists)
            {
                // Re-queues deletion every time the lock is found, so the request stays in place
                // until a reboot happens.
                RequestLockFileDeleteOnReboot();
            }
            return exists;
        }
    }
}
