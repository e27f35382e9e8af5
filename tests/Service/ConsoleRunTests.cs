using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Engine.Win.ipc;
using Engine.Win.ipc.StartupPrograms;
using Engine.Win.ipc.UrlBlock;
using Microsoft.Win32;
using SystemToolsWindows.StartupItems;
using Utilizr.Info;
using Xunit;

namespace Security.Tests.Service
{
    public class ConsoleRunTests
    {
        /// <summary>
        /// This made-up SID's hive holds only what these tests write, so a scan finds no other Run
        /// entries.
        /// </summary>
        private const string Sid = "S-1-5-21-7003-console";
        private const string RunKey = Sid + @"\Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// The service process writes this log. The test reads it after the process has gone.
        /// </summary>
        private static readonly string LogFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Security", "logs", StringTables.StringTable.StringEntry3());

        public ConsoleRunTests() => TestEnvironment.Use();

        /// <summary>
        /// Starts SecurityService.exe under mono as a console process and runs the action once the
        /// ready line is printed. The process is always killed afterwards.
        /// </summary>
        private static void RunService(Action whileRunning)
        {
            // A fresh fake Windows directory with System32\drivers, passed in through windir, so
            // nothing from an earlier run stays.
            string windows = Path.Combine(AppInfo.DirectoryRootPath, "console-windows");
            if (Directory.Exists(windows))
                Directory.Delete(windows, true);
            Directory.CreateDirectory(Path.Combine(windows, "System32", "drivers"));
            var start = new ProcessStartInfo("mono", "SecurityService.exe " + StringTables.StringTable.StringEntry12())
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["windir"] = windows;
            using (var running = new ManualResetEventSlim())
            using (var service = Process.Start(start))
            {
                // Both streams are read asynchronously so a full pipe cannot stall the service
                // before it prints the ready line.
                service.OutputDataReceived += (s, e) => { if (e.Data == StringTables.StringTable.StringEntry34()) running.Set(); };
                service.BeginOutputReadLine();
                service.BeginErrorReadLine();
                try
                {
                    Assert.True(running.Wait(TimeSpan.FromSeconds(60)));
                    whileRunning();
                }
                finally
                {
                    // The service is killed in finally so a failed assertion never leaves it
                    // running into the next test.
                    service.Kill();
                    service.WaitForExit();
                }
            }
        }

        [Fact]
        public void TheConsoleRunSwitchesTheWebShieldOnAndServesTheEndpointsUntilItIsStopped()
        {
            // The log is deleted first so the count below sees only this run.
            File.Delete(LogFile);
            RunService(() =>
            {
                GetStateResult state = null;
                // Up to 20 polls, 500 ms apart (about 10 s), because the shield may still be
                // switching on when the endpoint first answers.
                for (int attempt = 0; attempt < 20 && state?.IsEnabled != true; attempt++, Thread.Sleep(500))
                    IpcClients.EndInvoke(IpcClients.Invoke<IUrlBlockerService>(s => state = s.Wrapper().GetState()));
                Assert.Null(state.Error);
                Assert.True(state.IsEnabled);
            });
            // The console run must log one "IPC: Serving" line for each of its 7 endpoints.
            Assert.Equal(7, File.ReadLines(LogFile).Count(l => l.Contains("IPC: Serving ")));
        }

        /// <summary>
        /// Scans the test SID and collects every item found until the scan-complete callback
        /// arrives, failing after 30 s.
        /// </summary>
        private static List<StartupProgramEventArgs> Scan()
        {
            var found = new List<StartupProgramEventArgs>();
            var callbacks = StartupProgramsServiceCallbacks.Instance;
            using (var scanned = new ManualResetEventSlim())
            {
                // Items may arrive on another thread, hence the lock.
                EventHandler<StartupProgramEventArgs> onFound = (s, e) => { lock (found) found.Add(e); };
                EventHandler onComplete = (s, e) => scanned.Set();
                callbacks.StartupProgramsItemFound += onFound;
                callbacks.StartupProgramsScanComplete += onComplete;
                try
                {
                    IpcClients.EndInvoke(IpcClients.Invoke<IStartupProgramService>(s => s.Wrapper().Scan(Sid)));
                    Assert.True(scanned.Wait(TimeSpan.FromSeconds(30)));
                }
                finally
                {
                    callbacks.StartupProgramsItemFound -= onFound;
                    callbacks.StartupProgramsScanComplete -= onComplete;
                }
            }
            return found;
        }

        [Fact]
        public void ARunValueThatAnotherProcessAddsAfterADisableIsFoundAndKept()
        {
            // false: no error if the hive is absent. Only values written by this test remain.
            Registry.Users.DeleteSubKeyTree(Sid, false);
            using (var run = Registry.Users.CreateSubKey(RunKey))
                run.SetValue("SysA Console Tool", "/opt/sysa/console.exe");
            RunService(() =>
            {
                var tool = Scan().Single(i => i.Name == "SysA Console Tool");
                var callbacks = StartupProgramsServiceCallbacks.Instance;
                using (var changed = new ManualResetEventSlim())
                {
                    EventHandler<StartupProgramEventArgs> onChanged = (s, e) => changed.Set();
                    callbacks.StartupProgramsStateChanged += onChanged;
                    try
                    {
                        // The test waits for the state-change callback so the disable has finished
                        // before the second value is written.
                        IpcClients.EndInvoke(IpcClients.Invoke<IStartupProgramService>(s => s.Wrapper().ApplyStateChange(tool, false, Sid)));
                        Assert.True(changed.Wait(TimeSpan.FromSeconds(10)));
                    }
                    finally
                    {
                        callbacks.StartupProgramsStateChanged -= onChanged;
                    }
                }

                using (var run = Registry.Users.CreateSubKey(RunKey))
                    run.SetValue("SysB Console Tool", "/opt/sysb/console.exe");
                Assert.True(Scan().Single(i => i.Name == "SysB Console Tool").IsEnabled);
            });
            // After the service stops, the disabled value is gone from the Run key and the value
            // added later is still there.
            using (var run = Registry.Users.OpenSubKey(RunKey))
                Assert.Equal(new[] { "SysB Console Tool" }, run.GetValueNames());
        }
    }
}
