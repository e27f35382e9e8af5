using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Engine.Win;
using Microsoft.Win32;
using SystemToolsWindows.Applications;
using Utilizr.Info;
using Xunit;

namespace Security.Tests.SystemTools
{
    public class ApplicationsTests : IDisposable
    {
        private const string Sid = "S-1-5-21-7002-sysA";
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

        private readonly string _folder = Path.Combine(AppInfo.DirectoryRootPath, "Applications");

        public ApplicationsTests()
        {
            TestEnvironment.Use();
            Dispose();
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Registry.Users.DeleteSubKeyTree(Sid, false);
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        private static ApplicationsManagement NewManagement()
        {
            var management = new ApplicationsManagement();
            management.PsuedoWhitelistApp(TuneUpExclusions.ExcludedBrandStrings);
            management.WhitelistApp(TuneUpExclusions.ExcludedAvStrings);
            return management;
        }

        private static void Wait(Action<AsyncCallback> start)
        {
            using (var done = new ManualResetEventSlim())
            {
                start(ar => done.Set());
                Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
            }
        }

        private string Script(string name, string body)
        {
            string path = Path.Combine(_folder, name + ".sh");
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            return path;
        }

        private static void Register(string keyName, string displayName, string uninstallString)
        {
            using (var key = Registry.Users.CreateSubKey(Sid + @"\" + UninstallKey + @"\" + keyName))
            {
                key.SetValue("DisplayName", displayName);
                key.SetValue("DisplayVersion", "1.0");
                key.SetValue("Publisher", "SysA");
                key.SetValue("UninstallString", uninstallString);
            }
        }

        [Fact]
        public void AListedProgramsUninstallerIsRun()
        {
            string marker = Path.Combine(_folder, "uninstalled");
            Register("SysAApp", "SysA Sample App", Script("uninstall", "echo done > \"" + marker + "\""));
            Register("Nord", "NordVPN", Script("nord", "exit 0"));
            Register("AntiTrack", "AntiTrack", Script("antitrack", "echo done > \"" + marker + ".antitrack\""));
            using (var key = Registry.Users.CreateSubKey(Sid + @"\" + UninstallKey + @"\Component"))
            {
                key.SetValue("DisplayName", "SysA Component");
                key.SetValue("UninstallString", Script("component", "exit 0"));
                key.SetValue("SystemComponent", 1, RegistryValueKind.DWord);
            }

            var management = NewManagement();
            var found = new List<ApplicationsEventArgs>();
            management.ItemFound += (s, e) => found.Add(e);
            Wait(cb => management.StartScanning(Sid, cb));

            var app = found.Single(a => a.DisplayName == "SysA Sample App");
            // Mono's registry gives subkey names in lower case.
            Assert.Equal(@"HKEY_CURRENT_USER\" + UninstallKey + @"\SysAApp", app.RegistryPath, ignoreCase: true);
            Assert.Equal("SysA", app.Publisher);
            Assert.False(app.IsWhitelisted);
            var antiTrack = found.Single(a => a.DisplayName == "AntiTrack");
            Assert.True(antiTrack.IsWhitelisted);
            Assert.DoesNotContain(found, a => a.DisplayName == "NordVPN" || a.DisplayName == "SysA Component");

            var events = new List<string>();
            management.UninstallWorkerStarting += (s, e) => events.Add("starting");
            management.ItemStartingUninstall += (s, e) => events.Add("uninstalling " + e.DisplayName);
            management.ItemUninstalled += (s, e) => events.Add("uninstalled " + e.DisplayName + " " + e.HasUninstalledSuccessfully);
            management.UninstallWorkerCompleting += (s, e) => events.Add("completing");
            Wait(cb => management.SetProgramsToUninstall(new List<ApplicationsEventArgs> { app, antiTrack }, cb));

            Assert.Equal(new[] { "starting", "uninstalling SysA Sample App", "uninstalled SysA Sample App True", "completing" }, events);
            Assert.True(File.Exists(marker));
            Assert.False(File.Exists(marker + ".antitrack"));
            Assert.Equal(new[] { app, antiTrack }, management.GetProgramsToUninstall());
        }

        [Fact]
        public void AFailingOrMissingUninstallerCountsAsNotUninstalled()
        {
            var failing = new ApplicationsEventArgs("SysA Failing", "1", "SysA", Script("failing", "exit 3"), null);
            var missing = new ApplicationsEventArgs("SysA Missing", "1", "SysA", Path.Combine(_folder, "missing.sh"), null);
            var quiet = new ApplicationsEventArgs("SysA Quiet", "1", "SysA", Script("loud", "exit 1"), Script("quiet", "exit 0"));

            Wait(cb => NewManagement().SetProgramsToUninstall(new List<ApplicationsEventArgs> { failing, missing, quiet }, cb));

            Assert.Equal(new[] { false, false, true }, new[] { failing, missing, quiet }.Select(a => a.HasUninstalledSuccessfully));
            Assert.Equal(new[] { 0, 0, 1 }, new[] { failing, missing, quiet }.Select(a => a.SuccessfullSteps));
            Assert.Equal(3, quiet.CurrentStep);
            Assert.Equal(3, quiet.OverallSteps);
        }
    }
}
