using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using SystemToolsWindows;
using SystemToolsWindows.DiskCleaner;
using Utilizr.Info;
using Xunit;

namespace Security.Tests.SystemTools
{
    public class DiskCleanerTests : IDisposable
    {
        private readonly string _root = Path.Combine(AppInfo.DirectoryRootPath, "DiskCleaner");
        private readonly DiskCleanerInfo _info;

        public DiskCleanerTests()
        {
            TestEnvironment.Use();
            // Clears leftovers of an earlier run before the scan path is set.
            Dispose();
            // Pointing local app data into the test root keeps the scan away from the real
            // profile.
            _info = new DiskCleanerInfo { UserLocalAppDataPath = Path.Combine(_root, "LocalAppData") };
        }

        public void Dispose()
        {
            if (Directory.Exists(_root))
                Directory.Delete(_root, true);
        }

        private static string Write(string path, int size)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[size]);
            return path;
        }

        private static void Wait(Action<AsyncCallback> start)
        {
            using (var done = new ManualResetEventSlim())
            {
                start(ar => done.Set());
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            }
        }

        private string ReportArchive => Path.Combine(_info.UserLocalAppDataPath, ResourceStrings.Eb());

        [Fact]
        public void AStoppedScanFindsNothingMoreAndTheNextScanRunsInFull()
        {
            string report = Write(Path.Combine(ReportArchive, "Report1", "a.wer"), 10);
            // Only the report under ReportArchive is expected among the found items; this file is
            // scanned but never reported.
            Write(Path.Combine(_info.UserLocalAppDataPath, ResourceStrings.dy(), "b.dmp"), 10);

            var management = new DiskCleanerManagement();
            var found = new List<string>();
            bool busyWhileScanning = false;
            management.ItemFound += (s, e) => { lock (found) found.Add(e.Item.Path); };
            // Records IsBusy during the first scanned item, then stops the scan so nothing is
            // found.
            EventHandler<DiskItemScannedEventArgs> stop = (s, e) =>
            {
                busyWhileScanning = management.IsBusy;
                management.StopWork = true;
            };
            management.ItemScanned += stop;
            Wait(cb => management.StartDiskScan(_info, false, cb));
            Assert.True(busyWhileScanning);
            Assert.False(management.IsBusy);
            Assert.Empty(found);

            // The handler must go, or the second scan stops too; the full result shows StopWork
            // does not carry over.
            management.ItemScanned -= stop;
            Wait(cb => management.StartDiskScan(_info, false, cb));
            Assert.Equal(new[] { report }, found);
        }
    }
}
