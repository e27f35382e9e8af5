using System;
using System.IO;
using System.Linq;
using System.Threading;
using AviraLib;
using Engine.Win;
using Engine.Win.ipc;
using Engine.Win.ipc.Antivirus;
using Security.Tests.Shared;
using Utilizr.IPC;
using Xunit;

namespace Security.Tests.Ipc
{
    public class AntivirusServiceTests : IDisposable
    {
        private const string Eicar = @"X5O!P%@AP[4\PZX54(P^)7CC)7}$" + "EICAR-STANDARD-ANTIVIRUS-" + "TEST-FILE!$H+H*";

        private readonly Local _local;
        private readonly string _folder;

        public AntivirusServiceTests()
        {
            TestEnvironment.Use();
            _local = new Local();
            _folder = _local.Folder("scanned");
            Directory.CreateDirectory(AviraSDK.SavapiDirectory);
            File.WriteAllText(Path.Combine(AviraSDK.SavapiDirectory, "defs.vdf"), "definitions");
            File.Delete(AviraSDK.LicenceKeyPath);
            SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.StartServer(nameof(AntivirusServiceTests));
        }

        public void Dispose()
        {
            using (var disconnected = new ManualResetEventSlim())
            {
                EventHandler onDisconnected = (s, e) => disconnected.Set();
                AntivirusServiceCallbacks.Instance.Disconnected += onDisconnected;
                SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.StopServer();
                disconnected.Wait(TimeSpan.FromSeconds(5));
                AntivirusServiceCallbacks.Instance.Disconnected -= onDisconnected;
            }
            _local.Dispose();
        }

        private static void Call(Action<IAntivirusServiceWrapper> action)
        {
            IpcClients.EndInvoke(IpcClients.Invoke<IAntivirusService>(s => action(s.Wrapper())));
        }

        private int LicenceRequests => _local.Api.Requests.Count(r => r == "GET /av/license");

        private string Write(string name, string content)
        {
            string path = Path.Combine(_folder, name);
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void TheRefusedLicenceKeepsTheEngineRealtimeAndTheFolderWatcherDown()
        {
            AvOperationResult init = null, realtime = null;
            bool initialised = true;
            int requests = 0;
            Call(av =>
            {
                init = av.InitializeAntivirusSDK(true);
                realtime = av.EnableRealtimeScanner(true);
                requests = LicenceRequests;
                av.EnableFolderWatcher(true, _folder);
                initialised = av.IsAntivirusInitialised();
            });

            Assert.Equal(ErrorTypeFlag.LicenceDownloadFailure, init.ErrorFlags);
            Assert.Equal(ErrorTypeFlag.LicenceDownloadFailure, realtime.ErrorFlags);
            Assert.Equal(requests + 1, LicenceRequests);
            Assert.False(initialised);
            Assert.False(File.Exists(AviraSDK.LicenceKeyPath));
        }

        [Fact]
        public void ACustomScanEndsAtTheRefusedLicenceWithoutScanning()
        {
            Write("eicar.com", Eicar);
            var callbacks = AntivirusServiceCallbacks.Instance;
            int events = 0;
            EventHandler<ScanProgressEventArgs> onProgress = (s, e) => events++;
            EventHandler<AvOperationResult> onComplete = (s, e) => events++;
            callbacks.CustomScanProgress += onProgress;
            callbacks.CustomScanCompleted += onComplete;
            AvOperationResult started = null;
            try
            {
                Call(av => started = av.StartCustomScan(new OnDemandScanInfo { Paths = { _folder } }));
            }
            finally
            {
                callbacks.CustomScanProgress -= onProgress;
                callbacks.CustomScanCompleted -= onComplete;
            }

            Assert.Equal(ErrorTypeFlag.LicenceDownloadFailure, started.ErrorFlags);
            Assert.Equal(0, events);
            Assert.Equal(1, LicenceRequests);
        }

        [Fact]
        public void QuarantineEndsAtTheRefusedLicenceAndLeavesTheFileInPlace()
        {
            string file = Write("eicar.com", Eicar);
            QuarantineResult moved = null;
            QuarantineItem[] listed = null;
            Call(av =>
            {
                moved = av.MoveFileToQuarantine(new MoveQuarantineArgs { File = file, ThreatName = "Eicar-Test-Signature", ThreatType = "virus" });
                listed = av.GetQuarantineItems();
            });

            Assert.Null(moved);
            Assert.Empty(listed);
            Assert.Equal(Eicar, File.ReadAllText(file));
            Assert.Equal(2, LicenceRequests);
        }

        [Fact]
        public void ADefinitionsUpdateEndsAtTheRefusedLicence()
        {
            Exception error = null;
            using (var failed = new ManualResetEventSlim())
            {
                EventHandler<SDKDownloadEventArgs> onError = (s, e) => { error = e.Error; failed.Set(); };
                AntivirusServiceCallbacks.Instance.AviraDefinitionsError += onError;
                try
                {
                    Call(av => av.UpdateAviraDefinitions());
                    Assert.True(failed.Wait(TimeSpan.FromSeconds(10)));
                }
                finally
                {
                    AntivirusServiceCallbacks.Instance.AviraDefinitionsError -= onError;
                }
            }

            Assert.Equal("License does not exist", error.Message);
            Assert.Equal(1, LicenceRequests);
        }
    }
}
