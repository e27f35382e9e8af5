using System.ComponentModel;
using System.IO;
using AviraLib;
using Engine.Win;
using Microsoft.Win32;
using Utilizr;
using Utilizr.Info;
using Xunit;

namespace Security.Tests.Antivirus
{
    public class DriverTests
    {
        public DriverTests()
        {
            // DriverState.json is deleted and reloaded so each test starts with no recorded driver
            // install.
            TestEnvironment.Use();
            File.Delete(Path.Combine(AppInfo.DataDirectory, "DriverState.json"));
            Loadable<DriverState>.ReloadInstance();
        }

        [Fact]
        public void InstallCheckAndUninstallRunUpToTheWindowsTools()
        {
            // The install is expected to fail with a Win32Exception, and that failure must not
            // leave OnAccessDriverInstalled set.
            Assert.Throws<Win32Exception>(() => DriverInstaller.InstallOADriverWithRetry());
            Assert.False(Loadable<DriverState>.Instance.OnAccessDriverInstalled);
            Assert.Throws<Win32Exception>(() => DriverInstaller.RequiresDriverUpgrade());
            Assert.Throws<Win32Exception>(() => DriverInstaller.UninstallOADriver(out _));

            // Setting the uninstalled flags must persist a not-installed state and create the
            // reboot lock.
            RebootUtil.SetDriverUninstalledFlags();
            Loadable<DriverState>.ReloadInstance();
            Assert.False(Loadable<DriverState>.Instance.OnAccessDriverInstalled);
            Assert.True(RebootUtil.RebootLockExists());
            // The setup lock is removed so later tests do not see a pending reboot.
            File.Delete(Path.Combine(AppInfo.DataDirectory, ho.Strings.LOCK_FILE_SETUP));
        }

        [Fact]
        public void AnInstalledEngineProductIsAConflictFoundBeforeAnythingRuns()
        {
            // An Uninstall entry whose DisplayName names the engine's own product is expected to
            // be reported as a conflict before any install step runs.
            const string key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\TestConflict";
            using (var app = Registry.CurrentUser.CreateSubKey(key))
            {
                app.SetValue("DisplayName", "Avira Security");
                app.SetValue("InstallLocation", "/opt/avira");
            }
            try
            {
                var conflict = Assert.Throws<DriverConflictException>(() => DriverInstaller.InstallOADriverWithRetry());
                Assert.Equal(DriverNames.AVIRA, conflict.Software);
                Assert.Contains(ConflictingAntivirus.Avira, ConflictingAntivirusCheck.GetInstalledKnownAvList());
            }
            finally
            {
                // The key is removed even on failure, or every later install would meet the same
                // conflict.
                Registry.CurrentUser.DeleteSubKeyTree(key);
            }
        }
    }
}
