using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Engine.Win.ipc;
using Engine.Win.ipc.JunkShredder;
using SystemToolsWindows;
using SystemToolsWindows.DiskCleaner;
using Utilizr.Info;
using Utilizr.IPC;
using Xunit;

namespace Security.Tests.Ipc
{
    public class JunkShredderServiceTests : IDisposable
    {
        /// <summary>
        /// Everything the test writes sits under this root, which Dispose deletes whole.
        /// </summary>
        private readonly string _root = Path.Combine(AppInfo.DirectoryRootPath, "JunkShredder");

        public JunkShredderServiceTests()
        {
            TestEnvironment.Use();
            SingletonServiceHelper<JunkShredderService, IJunkShredderService, IJunkShredderServiceCallbacks>.StartServer(nameof(JunkShredderServiceTests));
        }

        public void Dispose()
        {
            IpcRulesTests.StopAndWaitForTheReceiver<JunkShredderService, IJunkShredderService, IJunkShredderServiceCallbacks>(JunkShredderServiceCallbacks.Instance);
            if (Directory.Exists(_root))
                Directory.Delete(_root, true);
        }

        [Fact]
        public void AJunkFileFoundOverThePipeIsDeleted()
        {
            var info = new DiskCleanerInfo { UserLocalAppDataPath = Path.Combine(_root, "LocalAppData") };
            string report = Path.Combine(info.UserLocalAppDataPath, ResourceStrings.Eb(), "Report1", "crash.wer");
            Directory.CreateDirectory(Path.GetDirectoryName(report));
            // The file is 64 bytes, so the reported size can be checked exactly.
            File.WriteAllBytes(report, new byte[64]);

            var callbacks = JunkShredderServiceCallbacks.Instance;
            var found = new List<DiskItem>();
            var deleted = new List<DiskItemDeletedEventArgs>();
            bool started = false, cleaning = false;
            using (var scanned = new ManualResetEventSlim())
            using (var cleaned = new ManualResetEventSlim())
            {
                // Found items are added under a lock because callbacks may arrive on several
                // threads.
                EventHandler<DiskItemFoundEventArgs> onFound = (s, e) => { lock (found) found.Add(e.Item); };
                EventHandler onScanned = (s, e) => scanned.Set();
                EventHandler<DiskItemDeletedEventArgs> onDeleted = (s, e) => deleted.Add(e);
                EventHandler onCleaned = (s, e) => cleaned.Set();
                callbacks.DiskItemFound += onFound;
                callbacks.DiskScanComplete += onScanned;
                callbacks.DiskItemDeleted += onDeleted;
                callbacks.DiskCleanComplete += onCleaned;
                try
                {
                    IpcClients.EndInvoke(IpcClients.Invoke<IJunkShredderService>(s => started = s.Wrapper().StartScan(info, false)));
                    Assert.True(started);
                    Assert.True(scanned.Wait(TimeSpan.FromSeconds(30)));
                    // Exactly this one path must be found, with the size that was written.
                    Assert.Equal(new[] { report }, found.Select(i => i.Path));
                    Assert.Equal(64, found[0].Size);

                    IpcClients.EndInvoke(IpcClients.Invoke<IJunkShredderService>(s =>
                        cleaning = s.Wrapper().QueueCleanChunk(found) && s.Wrapper().StartClean(info)));
                    Assert.True(cleaning);
                    Assert.True(cleaned.Wait(TimeSpan.FromSeconds(30)));
                }
                finally
                {
                    callbacks.DiskItemFound -= onFound;
                    callbacks.DiskScanComplete -= onScanned;
                    callbacks.DiskItemDeleted -= onDeleted;
                    callbacks.DiskCleanComplete -= onCleaned;
                }
            }

            // There must be exactly one deletion event, and it must report success.
            Assert.True(deleted.Single().Deleted);
            Assert.False(File.Exists(report));
        }
    }
}
