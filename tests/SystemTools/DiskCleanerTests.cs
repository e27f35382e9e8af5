using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SystemToolsWindows;
using SystemToolsWindows.DiskCleaner;
using Utilizr.Async;
using Utilizr.Info;
using Utilizr.Windows;
using Xunit;

namespace Security.Tests.SystemTools
{
    public class DiskCleanerTests : IDisposable
    {
        private const string WerApp = "SysA.exe";

        private readonly string _root = Path.Combine(AppInfo.DirectoryRootPath, "DiskCleaner");
        private readonly DiskCleanerInfo _info;

        public DiskCleanerTests()
        {
            TestEnvironment.Use();
            Dispose();
            _info = new DiskCleanerInfo { UserLocalAppDataPath = Path.Combine(_root, "LocalAppData") };
        }

        public void Dispose()
        {
            using (var werApps = RegistryHelper.GetKeyFromPath(ResourceStrings.dz(), writable: true))
                werApps.DeleteSubKeyTree(WerApp, false);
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
        public void AReportFileIsFoundThenDeleted()
        {
            string report = Write(Path.Combine(ReportArchive, "Report1", "crash.dmp"), 100);
            string nested = Write(Path.Combine(ReportArchive, "Report1", "Sub", "Report.wer"), 50);
            string userDump = Write(Path.Combine(_info.UserLocalAppDataPath, ResourceStrings.dy(), "app.dmp"), 30);
            string appDumps = Path.Combine(_root, "AppDumps");
            string appDump = Write(Path.Combine(appDumps, "tool.dmp"), 20);
            using (var werApp = RegistryHelper.GetKeyFromPath(ResourceStrings.dz() + @"\" + WerApp, writable: true))
                werApp.SetValue(ResourceStrings.EB(), appDumps);

            var management = new DiskCleanerManagement();
            var found = new List<DiskItemFoundEventArgs>();
            var scanned = new List<DiskItemScannedEventArgs>();
            management.ItemFound += (s, e) => { lock (found) found.Add(e); };
            management.ItemScanned += (s, e) => { lock (scanned) scanned.Add(e); };
            Wait(cb => management.StartDiskScan(_info, false, cb));

            Assert.Equal(new[] { report, nested }, found.Select(f => f.Item.Path).OrderBy(p => p));
            Assert.Equal(2, found.Max(f => f.TotalFound));
            Assert.Equal(150, found.Max(f => f.TotalFoundBytes));
            // The dump folders are scanned; their files count as found only with the hidden dump
            // extension (ResourceStrings.Ec), which no file name has here.
            var scannedPaths = scanned.Select(e => e.Item.Path).ToList();
            Assert.Contains(userDump, scannedPaths);
            Assert.Contains(appDump, scannedPaths);
            Assert.Contains(report, scannedPaths);
            Assert.Equal(scanned.Count, scanned.Max(e => e.TotalScanned));

            var deleted = new List<DiskItemDeletedEventArgs>();
            management.ItemDeleted += (s, e) => deleted.Add(e);
            management.QueueDiskCleanChunk(found.Select(f => f.Item));
            Wait(cb => management.StartDiskClean(_info, ar =>
            {
                AsyncHelper.EndExecute(ar);
                cb(ar);
            }));

            Assert.Equal(2, deleted.Count(d => d.Deleted));
            Assert.Equal(150, deleted.Max(d => d.TotalDeletedBytes));
            Assert.False(File.Exists(report));
            Assert.False(File.Exists(nested));
            Assert.True(File.Exists(userDump));
        }

        [Fact]
        public void AStoppedScanFindsNothingMoreAndTheNextScanRunsInFull()
        {
            string report = Write(Path.Combine(ReportArchive, "Report1", "a.wer"), 10);
            Write(Path.Combine(_info.UserLocalAppDataPath, ResourceStrings.dy(), "b.dmp"), 10);

            var management = new DiskCleanerManagement();
            var found = new List<string>();
            bool busyWhileScanning = false;
            management.ItemFound += (s, e) => { lock (found) found.Add(e.Item.Path); };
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

            management.ItemScanned -= stop;
            Wait(cb => management.StartDiskScan(_info, false, cb));
            Assert.Equal(new[] { report }, found);
        }
    }
}
