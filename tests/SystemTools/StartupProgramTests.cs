using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Engine.Win;
using Microsoft.Win32;
using SystemToolsWindows.StartupItems;
using SystemToolsWindows.StartupItems.Type;
using Utilizr.Info;
using Xunit;

namespace Security.Tests.SystemTools
{
    public class StartupProgramTests : IDisposable
    {
        /// <summary>
        /// All registry data for these tests lives under this SID in HKEY_USERS, and Dispose
        /// removes that tree.
        /// </summary>
        private const string Sid = "S-1-5-21-7001-sysA";
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string ShellFoldersKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders";

        private readonly string _startupFolder;
        private readonly string _stateFolder = new StartupProgramsState().FileOutputDirectory;

        public StartupProgramTests()
        {
            TestEnvironment.Use();
            // Clears leftovers first; the Startup value under Shell Folders then points the scan
            // at the test folder.
            Dispose();
            Directory.CreateDirectory(_stateFolder);
            _startupFolder = Directory.CreateDirectory(Path.Combine(AppInfo.DirectoryRootPath, "Startup")).FullName;
            using (var shellFolders = Registry.Users.CreateSubKey(Sid + @"\" + ShellFoldersKey))
                shellFolders.SetValue("Startup", _startupFolder);
        }

        public void Dispose()
        {
            Registry.Users.DeleteSubKeyTree(Sid, false);
            if (Directory.Exists(_stateFolder))
                Directory.Delete(_stateFolder, true);
            // Dispose also runs from the constructor before _startupFolder is set, hence the null
            // check.
            if (_startupFolder != null && Directory.Exists(_startupFolder))
                Directory.Delete(_startupFolder, true);
        }

        private static StartupProgramManagement NewManagement()
        {
            // Short delays keep every scan well inside the 20-second wait, and
            // AllowMultipleStateChange lets a test change the same item more than once.
            return new StartupProgramManagement
            {
                AllowMultipleStateChange = true,
                ItemFoundDelayMs = 0,
                ItemLocationScanningDelayMs = 50,
                WhitelistAppsExtra = TuneUpExclusions.ExcludedAvStrings.ToList(),
            };
        }

        private static void Wait(Action<AsyncCallback> start)
        {
            using (var done = new ManualResetEventSlim())
            {
                start(ar => done.Set());
                Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
            }
        }

        private static List<StartupProgramEventArgs> Scan(StartupProgramManagement management)
        {
            var found = new List<StartupProgramEventArgs>();
            EventHandler<StartupProgramEventArgs> onFound = (s, e) => found.Add(e);
            management.StartupItemFound += onFound;
            Wait(cb =>
            {
                management.StartScanning(Sid, cb);
                // Checked right after starting, while the scan is still running.
                Assert.True(management.IsBusy);
            });
            management.StartupItemFound -= onFound;
            Assert.False(management.IsBusy);
            // Distinct folds repeated reports; item equality ignores case and the .exe extension,
            // as the last test shows.
            return found.Distinct().ToList();
        }

        private static StartupProgramEventArgs Change(StartupProgramManagement management, StartupProgramEventArgs item, bool enable)
        {
            StartupProgramEventArgs changed = null;
            // Keeps the last state-change args; stays null when none is raised.
            EventHandler<StartupProgramEventArgs> onChanged = (s, e) => changed = e;
            management.StartupItemStateChanged += onChanged;
            Wait(cb => management.ApplyStateChange(item, enable, Sid, cb));
            management.StartupItemStateChanged -= onChanged;
            return changed;
        }

        private static RegistryKey UserRun() => Registry.Users.CreateSubKey(Sid + @"\" + RunKey);

        [Fact]
        public void AStartupFolderFileIsMovedOutAndBack()
        {
            string file = Path.Combine(_startupFolder, "SysA Helper.bat");
            File.WriteAllText(file, "echo helper");
            // desktop.ini in the startup folder must never be listed.
            File.WriteAllText(Path.Combine(_startupFolder, "desktop.ini"), "");

            var management = NewManagement();
            var found = Scan(management);
            var helper = found.Single(i => i.Name == "SysA Helper");
            Assert.Equal(StartupProgramType.File, helper.Data.Single().SaveType);
            Assert.False(helper.CertificateInfo.IsSigned);
            Assert.DoesNotContain(found, i => i.Name.StartsWith("desktop"));

            // Disabling moves the file into the state folder, and enabling restores it with the
            // same content.
            Assert.True(Change(management, helper, false).StateChangeSuccessful);
            Assert.False(File.Exists(file));
            Assert.True(File.Exists(Path.Combine(_stateFolder, "SysA Helper.bat")));

            var listed = Scan(management).Single(i => i.Name == "SysA Helper");
            Assert.False(listed.IsEnabled);
            Assert.True(Change(management, listed, true).StateChangeSuccessful);
            Assert.Equal("echo helper", File.ReadAllText(file));
        }

        [Fact]
        public void AFailedChangeIsRevertedAndAStaleRecordCanBeDropped()
        {
            using (var run = UserRun())
                run.SetValue("SysA Gone", "/opt/sysa/gone.exe");
            string file = Path.Combine(_startupFolder, "SysA Lost.cmd");
            File.WriteAllText(file, "echo lost");

            var management = NewManagement();
            var found = Scan(management);

            // The value went away before the change: nothing to record, the item stays enabled.
            using (var run = UserRun())
                run.DeleteValue("SysA Gone");
            // The value was deleted before the change, so disabling fails, the item stays enabled,
            // and a later scan no longer lists it.
            var gone = Change(management, found.Single(i => i.Name == "SysA Gone"), false);
            Assert.False(gone.StateChangeSuccessful);
            Assert.True(gone.IsEnabled);

            // The moved copy went away: enabling fails and keeps the record, until it is dropped.
            Assert.True(Change(management, found.Single(i => i.Name == "SysA Lost"), false).StateChangeSuccessful);
            // With the moved copy gone, enabling fails and the disabled record stays until
            // RemoveDuplicate drops it.
            File.Delete(Path.Combine(_stateFolder, "SysA Lost.cmd"));
            var lost = Change(management, Scan(management).Single(i => i.Name == "SysA Lost"), true);
            Assert.False(lost.StateChangeSuccessful);
            Assert.False(lost.IsEnabled);

            found = Scan(management);
            Assert.DoesNotContain(found, i => i.Name == "SysA Gone");
            var stale = found.Single(i => i.Name == "SysA Lost");
            Assert.False(stale.IsEnabled);

            Wait(cb => management.RemoveDuplicate(stale, cb));
            Assert.DoesNotContain(Scan(management), i => i.Name == "SysA Lost");
        }

        [Fact]
        public void AProgramNamedWithAndWithoutItsExtensionIsOneItemInASet()
        {
            var set = new HashSet<StartupProgramEventArgs> { new StartupProgramEventArgs { Name = "SysA Tool.exe" } };
            // Add returns false because "sysa tool" equals "SysA Tool.exe" once case and the
            // extension are ignored.
            Assert.False(set.Add(new StartupProgramEventArgs { Name = "sysa tool" }));
        }
    }
}
