using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Engine.Win.ipc;
using Engine.Win.ipc.StartupPrograms;
using Microsoft.Win32;
using SystemToolsWindows.StartupItems;
using Utilizr.IPC;
using Xunit;

namespace Security.Tests.Ipc
{
    public class StartupProgramsServiceTests : IDisposable
    {
        private const string Sid = "S-1-5-21-7003-ipc";
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// This is the folder the service writes its state to. Dispose removes it.
        /// </summary>
        private readonly string _stateFolder = new StartupProgramsState().FileOutputDirectory;

        public StartupProgramsServiceTests()
        {
            TestEnvironment.Use();
            SingletonServiceHelper<StartupProgramsService, IStartupProgramService, IStartupProgramServiceCallbacks>.StartServer(nameof(StartupProgramsServiceTests));
        }

        public void Dispose()
        {
            IpcRulesTests.StopAndWaitForTheReceiver<StartupProgramsService, IStartupProgramService, IStartupProgramServiceCallbacks>(StartupProgramsServiceCallbacks.Instance);
            Registry.Users.DeleteSubKeyTree(Sid, false);
            if (Directory.Exists(_stateFolder))
                Directory.Delete(_stateFolder, true);
        }

        [Fact]
        public void AStartupEntryScannedOverThePipeIsDisabled()
        {
            // The Run value is written under the test SID, and the scan is given that SID.
            using (var run = Registry.Users.CreateSubKey(Sid + @"\" + RunKey))
                run.SetValue("SysA Ipc Tool", "/opt/sysa/ipc.exe");
            var callbacks = StartupProgramsServiceCallbacks.Instance;
            var found = new List<StartupProgramEventArgs>();
            StartupProgramEventArgs changed = null;
            bool started = false, changing = false, changeStarted = false;
            using (var scanned = new ManualResetEventSlim())
            using (var changedEvent = new ManualResetEventSlim())
            {
                EventHandler<StartupProgramEventArgs> onFound = (s, e) => found.Add(e);
                EventHandler onComplete = (s, e) => scanned.Set();
                EventHandler<StartupProgramEventArgs> onChanged = (s, e) => { changed = e; changedEvent.Set(); };
                EventHandler onChanging = (s, e) => changeStarted = true;
                callbacks.StartupProgramsItemFound += onFound;
                callbacks.StartupProgramsApplyStateChangesStarted += onChanging;
                callbacks.StartupProgramsScanComplete += onComplete;
                callbacks.StartupProgramsStateChanged += onChanged;
                try
                {
                    IpcClients.EndInvoke(IpcClients.Invoke<IStartupProgramService>(s => started = s.Wrapper().Scan(Sid)));
                    Assert.True(started);
                    Assert.True(scanned.Wait(TimeSpan.FromSeconds(30)));

                    var tool = found.Single(i => i.Name == "SysA Ipc Tool");
                    // The entry starts enabled, so disabling it is a real change.
                    Assert.True(tool.IsEnabled);
                    IpcClients.EndInvoke(IpcClients.Invoke<IStartupProgramService>(s => changing = s.Wrapper().ApplyStateChange(tool, false, Sid)));
                    Assert.True(changing);
                    // The start is announced before the change runs, so before its end.
                    Assert.True(changeStarted);
                    // The end of the change arrives later through the callbacks.
                    Assert.True(changedEvent.Wait(TimeSpan.FromSeconds(10)));
                }
                finally
                {
                    callbacks.StartupProgramsItemFound -= onFound;
                    callbacks.StartupProgramsScanComplete -= onComplete;
                    callbacks.StartupProgramsStateChanged -= onChanged;
                    callbacks.StartupProgramsApplyStateChangesStarted -= onChanging;
                }
            }

            Assert.True(changed.StateChangeSuccessful);
            Assert.False(changed.IsEnabled);
            // CreateSubKey opens the existing key, and the value must be gone from it.
            using (var run = Registry.Users.CreateSubKey(Sid + @"\" + RunKey))
                Assert.Null(run.GetValue("SysA Ipc Tool"));
        }

        [Fact]
        public void AScanStoppedOverThePipeEndsAtOnceAndTheNextScanRunsInFull()
        {
            using (var run = Registry.Users.CreateSubKey(Sid + @"\" + RunKey))
                run.SetValue("SysA Ipc Tool", "/opt/sysa/ipc.exe");
            var callbacks = StartupProgramsServiceCallbacks.Instance;
            var found = new List<string>();
            bool started = false;
            using (var scanning = new ManualResetEventSlim())
            using (var completed = new SemaphoreSlim(0))
            {
                EventHandler<StartupProgramLocationScanningEventArgs> onLocation = (s, e) => scanning.Set();
                EventHandler<StartupProgramEventArgs> onFound = (s, e) => { lock (found) found.Add(e.Name); };
                EventHandler onComplete = (s, e) => completed.Release();
                callbacks.StartupProgramsLocationScanning += onLocation;
                callbacks.StartupProgramsItemFound += onFound;
                callbacks.StartupProgramsScanComplete += onComplete;
                try
                {
                    IpcClients.EndInvoke(IpcClients.Invoke<IStartupProgramService>(s => started = s.Wrapper().Scan(Sid)));
                    Assert.True(started);
                    // The test waits for the first location, so the stop hits a scan that is
                    // already running.
                    Assert.True(scanning.Wait(TimeSpan.FromSeconds(10)));

                    // The service pauses 500 ms at each location, so a scan left alone ends well after this.
                    IpcClients.StopStartupProgramsScan();
                    // The 700 ms limit is only just above one 500 ms pause, so a scan that ignored
                    // the stop would miss it.
                    Assert.True(completed.Wait(TimeSpan.FromMilliseconds(700)));
                    // A second completion must also arrive before the next scan is started.
                    Assert.True(completed.Wait(TimeSpan.FromSeconds(10)));

                    // Only the second scan's items should count. The lock matches the one the
                    // handler takes.
                    lock (found) found.Clear();
                    IpcClients.EndInvoke(IpcClients.Invoke<IStartupProgramService>(s => started = s.Wrapper().Scan(Sid)));
                    Assert.True(started);
                    Assert.True(completed.Wait(TimeSpan.FromSeconds(30)));
                }
                finally
                {
                    callbacks.StartupProgramsLocationScanning -= onLocation;
                    callbacks.StartupProgramsItemFound -= onFound;
                    callbacks.StartupProgramsScanComplete -= onComplete;
                }
            }
            // The full second scan must still find the entry after the earlier stop.
            Assert.Contains("SysA Ipc Tool", found);
        }
    }
}
