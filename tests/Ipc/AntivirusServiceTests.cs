using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avira.SavapiNET;
using AviraLib;
using Engine.Win;
using Engine.Win.ipc;
using Engine.Win.ipc.Antivirus;
using Security.Tests.Shared;
using Utilizr.Conversion;
using Utilizr.Info;
using Utilizr.IPC;
using Xunit;

namespace Security.Tests.Ipc
{
    /// <summary>
    /// Each test starts from a fresh Local, a saved licence with both key types, the key file, a
    /// definitions file and a running AntivirusService server. Dispose stops that server and waits
    /// for the receiver to be told before Local is removed.
    /// </summary>
    public class AntivirusServiceTests : IDisposable
    {
        /// <summary>
        /// The EICAR test string, which scanners report as a virus. It lets these tests see real
        /// detections without harmful content.
        /// </summary>
        private const string Eicar = @"X5O!P%@AP[4\PZX54(P^)7CC)7}$" + "EICAR-STANDARD-ANTIVIRUS-" + "TEST-FILE!$H+H*";

        private readonly Local _local;
        private readonly string _folder;

        public AntivirusServiceTests()
        {
            TestEnvironment.Use();
            _local = new Local();
            _folder = _local.Folder("scanned");
            // What the licence server's answer leaves: a stored key of each type, the key file,
            // and the definitions in the sdk folder.
            long expires = DateTime.UtcNow.AddDays(30).ToUnixTimestamp();
            new AvLicence
            {
                // Both keys expire 30 days from now, so the stored licence counts as current for
                // the whole test.
                AvLicences = { new AvLicenceKey { Type = KeyType.AntiPhishing, Expires = expires, Key = new byte[] { 1 } }, new AvLicenceKey { Type = KeyType.Antivirus, Expires = expires, Key = new byte[] { 2 } } },
                LastUpdate = DateTime.UtcNow.ToUnixTimestamp(),
            }.Save();
            Directory.CreateDirectory(AviraSDK.SavapiDirectory);
            File.WriteAllBytes(AviraSDK.LicenceKeyPath, new byte[] { 1 });
            File.WriteAllText(Path.Combine(AviraSDK.SavapiDirectory, "defs.vdf"), "definitions");
            // The server starts only after the licence and SDK files exist, so it finds them from
            // the start.
            SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.StartServer(nameof(AntivirusServiceTests));
        }

        public void Dispose()
        {
            IpcRulesTests.StopAndWaitForTheReceiver<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>(AntivirusServiceCallbacks.Instance);
            _local.Dispose();
        }

        /// <summary>
        /// Call blocks until the action has run over the pipe, so variables set inside it can be
        /// read right after.
        /// </summary>
        private static void Call(Action<IAntivirusServiceWrapper> action)
        {
            IpcClients.EndInvoke(IpcClients.Invoke<IAntivirusService>(s => action(s.Wrapper())));
        }

        /// <summary>
        /// Only requests to this licence path count. Other calls the local API records are ignored.
        /// </summary>
        private int LicenceRequests => _local.Api.Requests.Count(r => r == "GET /av/license");

        /// <summary>
        /// The returned full path is compared with the paths the service reports.
        /// </summary>
        private string Write(string name, string content)
        {
            string path = Path.Combine(_folder, name);
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void TheRefusedLicenceStopsTheStartAndTheScanBeforeAnythingIsScanned()
        {
            // The licence server refused: nothing of its answer is left.
            File.Delete(Path.Combine(AppInfo.DataDirectory, "AvLicence.json"));
            File.Delete(AviraSDK.LicenceKeyPath);
            Write("eicar.com", Eicar);
            var callbacks = AntivirusServiceCallbacks.Instance;
            int events = 0;
            EventHandler<ScanProgressEventArgs> onProgress = (s, e) => events++;
            EventHandler<AvOperationResult> onComplete = (s, e) => events++;
            callbacks.CustomScanProgress += onProgress;
            callbacks.CustomScanCompleted += onComplete;
            AvOperationResult init = null, started = null;
            // This starts as true, so the later check for false proves the service answered.
            bool initialised = true;
            try
            {
                Call(av =>
                {
                    init = av.InitializeAntivirusSDK(false);
                    started = av.StartCustomScan(new OnDemandScanInfo { Paths = { _folder } });
                    initialised = av.IsAntivirusInitialised();
                });
            }
            finally
            {
                callbacks.CustomScanProgress -= onProgress;
                callbacks.CustomScanCompleted -= onComplete;
            }

            Assert.Equal(ErrorTypeFlag.LicenceDownloadFailure, init.ErrorFlags);
            Assert.Equal(ErrorTypeFlag.LicenceDownloadFailure, started.ErrorFlags);
            Assert.False(initialised);
            // No progress or completion event may arrive, because nothing is scanned once the
            // licence is refused.
            Assert.Equal(0, events);
            Assert.Equal(2, LicenceRequests);
            // The refusal must not leave a key file behind.
            Assert.False(File.Exists(AviraSDK.LicenceKeyPath));
        }

        [Fact]
        public void ACustomScanFindsTheEicarFileAndWithArchivesOnTheEicarZip()
        {
            string file = Write("eicar.com", Eicar);
            string zip = Local.Zip(Path.Combine(_folder, "eicar.zip"), ("eicar.com", Eicar));
            Write("clean.com", "clean");
            var callbacks = AntivirusServiceCallbacks.Instance;
            var found = new ConcurrentQueue<string>();
            AvOperationResult started = null, completed = null;
            using (var done = new ManualResetEventSlim())
            {
                EventHandler<ScanItemFoundArgs> onFound = (s, e) => found.Enqueue(e.FilePath);
                EventHandler<AvOperationResult> onComplete = (s, e) => { completed = e; done.Set(); };
                callbacks.CustomScanFoundItem += onFound;
                callbacks.CustomScanCompleted += onComplete;
                try
                {
                    Call(av =>
                    {
                        av.InitializeAntivirusSDK(false);
                        // Archive scanning is switched on first, and the zip is reported only
                        // because of it.
                        av.SetOnAccessScanArchives(true);
                        started = av.StartCustomScan(new OnDemandScanInfo { Paths = { _folder } });
                    });
                    // Completion comes later through the callbacks, after Call has returned, so
                    // the test waits for it.
                    Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
                }
                finally
                {
                    callbacks.CustomScanFoundItem -= onFound;
                    callbacks.CustomScanCompleted -= onComplete;
                }
            }

            Assert.True(started.Successful);
            Assert.True(completed.Successful);
            // Both sides are sorted because the order of found items follows the scan. The zip is
            // reported under its own path, and clean.com must not appear at all.
            Assert.Equal(new[] { file, zip }.OrderBy(f => f), found.OrderBy(f => f));
        }

        [Fact]
        public void OfTwoScansStartedAtOnceOnlyOneRuns()
        {
            Write("clean.com", "clean");
            AvOperationResult[] started = null;
            using (var done = new ManualResetEventSlim())
            {
                EventHandler<AvOperationResult> onComplete = (s, e) => done.Set();
                AntivirusServiceCallbacks.Instance.CustomScanCompleted += onComplete;
                try
                {
                    // Both starts run at once on pool threads through the same wrapper. The Result
                    // keeps Call from ending before both have answered.
                    Call(av => started = Task.WhenAll(Enumerable.Range(0, 2).Select(_ => Task.Run(() => av.StartCustomScan(new OnDemandScanInfo { Paths = { _folder } })))).Result);
                    // Only one completion is awaited, since only one scan is expected to run.
                    Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
                }
                finally
                {
                    AntivirusServiceCallbacks.Instance.CustomScanCompleted -= onComplete;
                }
            }

            // Which of the two starts wins is not fixed. Only the count is checked: one success
            // and one refusal.
            Assert.Single(started, r => r.Successful);
            Assert.Single(started, r => r.ErrorFlags == ErrorTypeFlag.OnDemandScanAlreadyRunning);
        }

        [Fact]
        public void AClientThatHasNotAuthenticatedCannotWipeTheSdkOrSwitchScanningFeatures()
        {
            AvOperationResult archives = null;
            // This call goes through IpcClients and succeeds. The raw connection below never
            // authenticates.
            Call(av => archives = av.SetOnAccessScanArchives(true));
            AvOperationResult cloud, unauthenticatedArchives;
            using (var connection = IpcConnection.Connect(typeof(IAntivirusService), AntivirusServiceCallbacks.Instance, typeof(IAntivirusServiceCallbacks), 5000))
            {
                var av = connection.CreateProxy<IAntivirusService>().Wrapper();
                // The download request from the unauthenticated connection must leave the key file
                // and the definitions in place, as the last checks show.
                av.DownloadAviraSDK(true, false, true);
                cloud = av.SetOnAccessApcEnabled(false);
                unauthenticatedArchives = av.SetOnAccessScanArchives(false);
            }

            Assert.True(archives.Successful);
            Assert.False(cloud.Successful);
            Assert.False(unauthenticatedArchives.Successful);
            Assert.True(File.Exists(AviraSDK.LicenceKeyPath));
            Assert.True(AviraSDK.HasVdfFiles());
        }

        [Fact]
        public void ADownloadRequestThatCannotReachTheServiceEndsInTheErrorDelegate()
        {
            // The server is stopped first, so the download request cannot reach the service.
            SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.StopServer();
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                // Either delegate ends the wait. The error must still be set, which shows the
                // error delegate was the one called.
                AviraSDK.BeginDownloadSDKWithGUIProcess(true, null, ex => { error = ex; done.Set(); }, done.Set, serviceDisconnectedIsError: false);
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            }

            Assert.NotNull(error);
        }

        [Fact]
        public void WithRealtimeOnAnEicarFileWrittenIntoAWatchedFolderIsQuarantined()
        {
            // WatchedFolders is shared static state. It is cleared so only this test's folder is
            // watched.
            OnAccessSession.WatchedFolders.Clear();
            OnAccessSession.WatchedFolders.Add(_folder);
            AvOperationResult realtime = null;
            Call(av => realtime = av.EnableRealtimeScanner(false));
            string file = Write("eicar.com", Eicar);
            string clean = Write("clean.com", "clean");
            // This polls for up to 10 seconds for the realtime scanner to remove the file.
            bool removed = SpinWait.SpinUntil(() => !File.Exists(file), TimeSpan.FromSeconds(10));
            QuarantineItem[] listed = null;
            Call(av =>
            {
                listed = av.GetQuarantineItems();
                // Realtime is paused before the test ends, so the scanner no longer acts on the
                // folder.
                av.PauseRealtimeScanner(false);
            });

            Assert.True(realtime.Successful);
            Assert.True(removed);
            Assert.Contains(listed, i => i.OriginalPath == file);
            Assert.True(File.Exists(clean));
        }

        [Fact]
        public void QuarantineMovesListsRestoresAndDeletesAnItem()
        {
            string file = Write("eicar.com", Eicar);
            var args = new MoveQuarantineArgs { File = file, ThreatName = "Eicar-Test-Signature", ThreatType = "virus" };
            QuarantineResult moved = null;
            bool movedAway = false, restored = false, deleted = false;
            string restoredText = null;
            QuarantineItem[] listed = null, left = null;
            Call(av =>
            {
                moved = av.MoveFileToQuarantine(args);
                movedAway = !File.Exists(file);
                listed = av.GetQuarantineItems();
                // The restored file is read back from its original path, not from the desktop
                // folder passed in.
                restored = av.RestoreQuarantineItem(moved.Item, _local.Folder("desktop"));
                restoredText = File.ReadAllText(file);
                // The restored file is quarantined a second time and that new item is deleted.
                // This leaves it neither listed nor on disk.
                deleted = av.DeleteQuarantineItem(av.MoveFileToQuarantine(args).Item);
                left = av.GetQuarantineItems();
            });

            Assert.True(moved.Success);
            Assert.True(movedAway);
            Assert.Contains(listed, i => i.Id == moved.Item.Id && i.OriginalPath == file);
            Assert.True(restored);
            Assert.Equal(Eicar, restoredText);
            Assert.True(deleted);
            Assert.DoesNotContain(left, i => i.OriginalPath == file);
            Assert.False(File.Exists(file));
        }
    }
}
