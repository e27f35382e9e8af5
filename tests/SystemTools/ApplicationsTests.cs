using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Engine.Win;
using SystemToolsWindows.Applications;
using Utilizr.Info;
using Xunit;

namespace Security.Tests.SystemTools
{
    public class ApplicationsTests : IDisposable
    {
        private readonly string _folder = Path.Combine(AppInfo.DirectoryRootPath, "Applications");

        /// <summary>
        /// Dispose runs first to clear anything an earlier run left in the folder.
        /// </summary>
        public ApplicationsTests()
        {
            TestEnvironment.Use();
            Dispose();
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        private static ApplicationsManagement NewManagement()
        {
            var management = new ApplicationsManagement();
            // The same exclusions as the product are applied, so the test sees the filtered list.
            management.PsuedoWhitelistApp(TuneUpExclusions.ExcludedBrandStrings);
            management.WhitelistApp(TuneUpExclusions.ExcludedAvStrings);
            return management;
        }

        private static void Wait(Action<AsyncCallback> start)
        {
            using (var done = new ManualResetEventSlim())
            {
                start(ar => done.Set());
                // Fails after 20 seconds instead of hanging when the callback never comes.
                Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
            }
        }

        private string Script(string name, string body)
        {
            string path = Path.Combine(_folder, name + ".sh");
            // The shebang and the chmod below let the script run as an uninstaller; the path is
            // quoted because it may hold spaces.
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            return path;
        }

        [Fact]
        public void AFailingOrMissingUninstallerCountsAsNotUninstalled()
        {
            var failing = new ApplicationsEventArgs("SysA Failing", "1", "SysA", Script("failing", "exit 3"), null);
            var missing = new ApplicationsEventArgs("SysA Missing", "1", "SysA", Path.Combine(_folder, "missing.sh"), null);
            // The first uninstaller exits with 1 but the second exits with 0, so this entry still
            // counts as uninstalled, with one successful step out of three.
            var quiet = new ApplicationsEventArgs("SysA Quiet", "1", "SysA", Script("loud", "exit 1"), Script("quiet", "exit 0"));

            Wait(cb => NewManagement().SetProgramsToUninstall(new List<ApplicationsEventArgs> { failing, missing, quiet }, cb));

            Assert.Equal(new[] { false, false, true }, new[] { failing, missing, quiet }.Select(a => a.HasUninstalledSuccessfully));
            // A nonzero exit and a missing file both leave zero successful steps.
            Assert.Equal(new[] { 0, 0, 1 }, new[] { failing, missing, quiet }.Select(a => a.SuccessfullSteps));
            Assert.Equal(3, quiet.CurrentStep);
            Assert.Equal(3, quiet.OverallSteps);
        }
    }
}
