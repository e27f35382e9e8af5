using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Engine.Win.ipc;
using Engine.Win.ipc.Applications;
using Microsoft.Win32;
using SystemToolsWindows.Applications;
using Utilizr.IPC;
using Xunit;

namespace Security.Tests.Ipc
{
    /// <summary>
    /// Programs are faked under a test SID in HKEY_USERS. Dispose stops the server and removes that
    /// SID's whole subtree.
    /// </summary>
    public class ApplicationsServiceTests : IDisposable
    {
        private const string Sid = "S-1-5-21-7004-ipc";
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

        public ApplicationsServiceTests()
        {
            TestEnvironment.Use();
            SingletonServiceHelper<ApplicationsService, IApplicationsService, IApplicationsServiceCallbacks>.StartServer(nameof(ApplicationsServiceTests));
        }

        public void Dispose()
        {
            IpcRulesTests.StopAndWaitForTheReceiver<ApplicationsService, IApplicationsService, IApplicationsServiceCallbacks>(ApplicationsServiceCallbacks.Instance);
            // The false argument means no exception if the test never created the key.
            Registry.Users.DeleteSubKeyTree(Sid, false);
        }

        [Fact]
        public void InstalledProgramsAreScannedOverThePipe()
        {
            // The uninstall entry sits in the test user's hive, and the scan is given the same
            // SID.
            using (var key = Registry.Users.CreateSubKey(Sid + @"\" + UninstallKey + @"\SysAIpcApp"))
            {
                key.SetValue("DisplayName", "SysA Ipc App");
                key.SetValue("DisplayVersion", "2.1");
                key.SetValue("Publisher", "SysA");
                key.SetValue("UninstallString", "/opt/sysa/uninstall");
            }
            var callbacks = ApplicationsServiceCallbacks.Instance;
            var found = new List<ApplicationsEventArgs>();
            bool started = false;
            using (var scanned = new ManualResetEventSlim())
            {
                EventHandler<ApplicationsEventArgs> onFound = (s, e) => found.Add(e);
                EventHandler onComplete = (s, e) => scanned.Set();
                callbacks.ApplicationsItemFound += onFound;
                callbacks.ApplicationsScanComplete += onComplete;
                try
                {
                    IpcClients.EndInvoke(IpcClients.Invoke<IApplicationsService>(s => started = s.Wrapper().StartScan(Sid)));
                    Assert.True(started);
                    Assert.True(scanned.Wait(TimeSpan.FromSeconds(30)));
                }
                finally
                {
                    callbacks.ApplicationsItemFound -= onFound;
                    callbacks.ApplicationsScanComplete -= onComplete;
                }
            }

            // The entry must be reported exactly once, with its publisher and uninstall string
            // passed through.
            var app = found.Single(a => a.DisplayName == "SysA Ipc App");
            Assert.Equal("SysA", app.Publisher);
            Assert.Equal("/opt/sysa/uninstall", app.UninstallString);
        }
    }
}
