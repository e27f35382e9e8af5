using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AviraLib;
using Xunit;

namespace Security.Tests.Antivirus
{
    public class OnDemandScanTests
    {
        [Fact]
        public void ACustomScanReportsProgressTheInfectedFileAndCompletion()
        {
            using (var local = new LocalEngine())
            {
                string infected = local.Write("downloads/eicar.com", LocalEngine.Eicar);
                local.Write("downloads/readme.txt", "nothing to see");
                var scanner = local.Scanner(2);
                var progress = new List<ScanProgressEventArgs>();
                var found = new List<ScanItemFoundArgs>();
                scanner.ScannerProgress += (s, e) => { lock (progress) progress.Add(e); };
                scanner.ScannerFoundItem += (s, e) => found.Add(e);
                var done = new ManualResetEvent(false);

                var ar = scanner.BeginCustomScan(new OnDemandScanInfo { Paths = { local.Folder } }, callback: _ => done.Set());
                LocalEngine.Wait(done);
                scanner.EndCustomScan(ar);

                Assert.False(scanner.ScanAborted);
                Assert.Equal(infected, Assert.Single(found).FilePath);
                Assert.Equal(2, progress.Count);
                Assert.Equal(1.0, progress.Max(p => p.Progress));
            }
        }

        [Fact]
        public void AScanPausesResumesAndAborts()
        {
            using (var local = new LocalEngine())
            {
                for (int i = 0; i < 20; i++)
                    local.Write($"file{i}.txt", "clean " + i);
                var scanner = local.Scanner(1);
                int scanned = 0;
                var paused = new ManualResetEvent(false);
                scanner.ScannerProgress += (s, e) =>
                {
                    scanned = e.FilesScanned;
                    if (e.FilesScanned == 1)
                    {
                        scanner.ScanPaused = true;
                        paused.Set();
                    }
                    else if (e.FilesScanned == 3)
                        scanner.AbortScan();
                };
                var done = new ManualResetEvent(false);

                var ar = scanner.BeginCustomScan(new OnDemandScanInfo { Paths = { local.Folder } }, callback: _ => done.Set());
                LocalEngine.Wait(paused);
                Thread.Sleep(300);
                Assert.Equal(1, scanned);
                scanner.ScanPaused = false;
                LocalEngine.Wait(done);
                scanner.EndCustomScan(ar);

                Assert.True(scanner.ScanAborted);
                Assert.Equal(3, scanned);
            }
        }
    }
}
