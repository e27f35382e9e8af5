using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AviraLib;
using Utilizr;
using Xunit;

namespace Security.Tests.Antivirus
{
    public class RealtimeTests
    {
        /// <summary>
        /// The caller is asked for the action; a clean file the notification filter names is told
        /// as safe.
        /// </summary>
        [Fact]
        public void AFileDroppedIntoAWatchedFolderIsDetectedAndHandledAsTheCallerChooses()
        {
            using (var local = new LocalEngine())
            {
                ScanItemFoundArgs asked = null;
                var handled = new ManualResetEvent(false);
                local.Engine.RealtimeVirusFoundHandler = (args, timeLimit) =>
                {
                    asked = args;
                    return PELSAREXScanAction.Quarantine;
                };
                local.Engine.RealtimeVirusFoundAutoHandled = (args, action) => handled.Set();
                var safe = new List<string>();
                local.Engine.SafeFileScanCompleteHandler = args => { lock (safe) safe.Add(args.FileName); };
                local.Engine.NotificationFilter = new NotificationFilter(new[] { local.Folder }, new[] { "exe" });
                local.Engine.EnableRealtimeScanningUnsafe = true;

                local.Write("notes.txt", "clean");
                string clean = local.Write("setup.exe", "clean");
                string file = local.Write("dropped.exe", LocalEngine.Eicar);
                SpinWait.SpinUntil(() => !File.Exists(file) && safe.Count > 0, 10000);
                local.Engine.EnableRealtimeScanningUnsafe = false;

                Assert.Equal(file, asked.FilePath);
                Assert.Equal(file, Assert.Single(local.Engine.Quarantine.GetQuarantimeItems()).OriginalPath);
                Assert.False(handled.WaitOne(0));
                Assert.Equal(clean, Assert.Single(safe));
            }
        }

        [Fact]
        public void TheFolderWatcherReportsADroppedInfectedFile()
        {
            using (var local = new LocalEngine())
            {
                var watcher = new FolderWatcher(local.Engine, local.Folder) { Enabled = true };
                ScanItemFoundArgs found = null;
                var detected = new ManualResetEvent(false);
                watcher.VirusFound += (s, args) => { found = args; detected.Set(); };

                local.Write("clean.txt", "clean");
                string file = local.Write("setup.exe", LocalEngine.Eicar);
                LocalEngine.Wait(detected);
                watcher.Stop();

                Assert.Equal(file, found.FilePath);
            }
        }

        /// <summary>
        /// Past the account's test-mode threshold the caller is no longer asked: the default action
        /// is taken and reported afterwards. A file the user let be stays excluded on access only
        /// while unchanged.
        /// </summary>
        [Fact]
        public void TestModeAndWhitelistedFilesChangeWhatADetectionDoes()
        {
            using (var local = new LocalEngine())
            {
                var engine = new AviraLib.Antivirus(1, false, false, false, testModeDetectionThreshold: 2);
                engine.Initialize();
                int asked = 0, testMode = 0;
                var auto = new ManualResetEvent(false);
                PELSAREXScanAction autoAction = PELSAREXScanAction.None;
                engine.RealtimeVirusFoundHandler = (args, limit) => { asked++; return PELSAREXScanAction.Whitelist; };
                engine.RealtimeVirusFoundAutoHandled = (args, action) => { autoAction = action; auto.Set(); };
                engine.TestModeActivated += (s, e) => testMode++;
                Loadable<AntivirusConfig>.Instance.OnAccessDefaultDetectedAction = PELSAREXScanAction.Delete;
                engine.EnableRealtimeScanningUnsafe = true;

                string allowed = local.Write("allowed.exe", LocalEngine.Eicar);
                SpinWait.SpinUntil(() => asked == 1, 10000);
                local.Write("second.exe", LocalEngine.Eicar);
                string third = local.Write("third.exe", LocalEngine.Eicar);
                LocalEngine.Wait(auto);
                SpinWait.SpinUntil(() => !File.Exists(third), 5000);
                engine.EndUninitialize(engine.BeginUninitialize());

                Assert.Equal(1, asked);
                Assert.Equal(1, testMode);
                Assert.Equal(PELSAREXScanAction.Delete, autoAction);
                Assert.False(File.Exists(third));
                Assert.True(Filter.IsWhitelistedOnAccessPath(allowed, true));
                File.AppendAllText(allowed, "changed");
                Assert.False(Filter.IsWhitelistedOnAccessPath(allowed, true));
            }
        }
    }
}
