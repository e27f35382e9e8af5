using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using AviraLib;
using CyleRia.User;
using Engine.Win;
using Engine.Win.ipc;
using Engine.Win.ipc.Antivirus;
using Engine.Win.wsc;
using Security.Tests.Antivirus;
using Security.Tests.Shared;
using SharedDesktop;
using Utilizr.Conversion;
using Utilizr.Info;
using Utilizr.IPC;
using Xunit;

namespace Security.Tests.Ipc
{
    public class AntivirusServiceTests : IDisposable
    {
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
            foreach (var file in new[] { "AvLicence.json", "DriverState.json" })
                File.Delete(Path.Combine(AppInfo.DataDirectory, file));
            AvLicence.ReloadInstance();
            DriverState.ReloadInstance();
            if (Directory.Exists(Quarantine.QuarantineDir))
                Directory.Delete(Quarantine.QuarantineDir, true);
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
            File.Delete(Path.Combine(AppInfo.DataDirectory, "AvLicence.json"));
            AvLicence.ReloadInstance();
        }

        /// <summary>
        /// The licence the licence server gave on an earlier run, kept in the licence store.
        /// </summary>
        private static void LicenceFetchedEarlier()
        {
            AvLicence.Instance.AvLicences.Add(new AvLicenceKey { Type = KeyType.AntiPhishing, Expires = DateTime.UtcNow.AddDays(30).ToUnixTimestamp(), ProductId = 7, Key = Encoding.ASCII.GetBytes("licence") });
            AvLicence.Instance.LastUpdate = DateTime.UtcNow.ToUnixTimestamp();
            AvLicence.SaveInstance();
        }

        private static void Call(Action<IAntivirusServiceWrapper> action)
        {
            IpcClients.EndInvoke(IpcClients.Invoke<IAntivirusService>(s => action(s.Wrapper())));
        }

        private string Write(string name, string content)
        {
            string path = Path.Combine(_folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void TheRefusedLicenceKeepsTheEngineDownAndAnEarlierOneStartsItWithRealtimeOff()
        {
            AvOperationResult init = null, realtime = null;
            Call(av =>
            {
                init = av.InitializeAntivirusSDK(false);
                realtime = av.EnableRealtimeScanner(true);
            });
            Assert.Contains("GET /av/license", _local.Api.Requests);
            Assert.Equal(ErrorTypeFlag.LicenceDownloadFailure, init.ErrorFlags);
            Assert.Equal(ErrorTypeFlag.LicenceDownloadFailure, realtime.ErrorFlags);
            Assert.False(File.Exists(AviraSDK.LicenceKeyPath));

            LicenceFetchedEarlier();
            // As the service program starts it: real-time only for an active paid or trial account.
            bool onAccess = Account.Instance.IsActivePaidOrTrial && Account.Instance.DeviceIsLicenced && Settings.Instance.AutostartRealtimeScanner;
            bool initialised = false, realtimeOn = true;
            Call(av =>
            {
                init = av.InitializeAntivirusSDK(onAccess);
                initialised = av.IsAntivirusInitialised();
                realtimeOn = av.IsRealtimeEnabled();
                av.UpdateWscState();
            });
            Assert.True(init.Successful);
            Assert.True(initialised);
            Assert.False(realtimeOn);
            Assert.Equal("licence", File.ReadAllText(AviraSDK.LicenceKeyPath));
            Assert.False(DriverState.Instance.OnAccessDriverInstalled);
            Assert.Empty(WSCHelper.ListProducts());
        }

        [Fact]
        public void ACustomScanOverThePipeReportsProgressTheEicarFileAndCompletion()
        {
            LicenceFetchedEarlier();
            string eicar = Write("downloads/eicar.com", LocalEngine.Eicar);
            Write("downloads/readme.txt", "nothing to see");
            var callbacks = AntivirusServiceCallbacks.Instance;
            var progress = new List<double>();
            ScanItemFoundArgs found = null;
            AvOperationResult started = null, completed = null;
            using (var done = new ManualResetEventSlim())
            {
                EventHandler<ScanProgressEventArgs> onProgress = (s, e) => { lock (progress) progress.Add(e.Progress); };
                EventHandler<ScanItemFoundArgs> onFound = (s, e) => found = e;
                EventHandler<AvOperationResult> onComplete = (s, e) => { completed = e; done.Set(); };
                callbacks.CustomScanProgress += onProgress;
                callbacks.CustomScanFoundItem += onFound;
                callbacks.CustomScanCompleted += onComplete;
                try
                {
                    Call(av => started = av.StartCustomScan(new OnDemandScanInfo { Paths = { _folder } }));
                    Assert.True(started.Successful);
                    Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
                }
                finally
                {
                    callbacks.CustomScanProgress -= onProgress;
                    callbacks.CustomScanFoundItem -= onFound;
                    callbacks.CustomScanCompleted -= onComplete;
                }
            }

            Assert.True(completed.Successful);
            Assert.Equal(eicar, found.FilePath);
            Assert.Equal(1.0, progress.Max());
        }

        /// <summary>
        /// Items listed over the pipe are deleted and restored with progress; an item gone in the
        /// meantime fails alone.
        /// </summary>
        [Fact]
        public void QuarantinedItemsAreListedDeletedAndRestoredWithProgress()
        {
            LicenceFetchedEarlier();
            string first = Write("first.com", LocalEngine.Eicar), second = Write("second.com", LocalEngine.Eicar);
            var callbacks = AntivirusServiceCallbacks.Instance;
            var progress = new List<QuarantineProgressEventArgs>();
            EventHandler<QuarantineProgressEventArgs> onProgress = (s, e) => progress.Add(e);
            callbacks.QuarantineDeleteProgress += onProgress;
            callbacks.QuarantineRestoreProgress += onProgress;
            List<QuarantineResult> moved = null;
            QuarantineItem[] listed = null, left = null;
            bool deleted = false, restored = true;
            try
            {
                Call(av =>
                {
                    moved = av.MoveFilesToQuarantine(new[] { first, second }.Select(f => new MoveQuarantineArgs { File = f, ThreatName = "Eicar-Test-Signature", ThreatType = "virus" }).ToList());
                    listed = av.GetQuarantineItems().OrderBy(i => i.OriginalPath).ToArray();
                    deleted = av.DeleteQuarantineItem(listed[0]);
                    restored = av.RestoreQuarantineItems(listed.ToList(), _folder);
                    left = av.GetQuarantineItems();
                });
            }
            finally
            {
                callbacks.QuarantineDeleteProgress -= onProgress;
                callbacks.QuarantineRestoreProgress -= onProgress;
            }

            Assert.All(moved, m => Assert.True(m.Success));
            Assert.Equal(new[] { first, second }, listed.Select(i => i.OriginalPath));
            Assert.True(deleted);
            Assert.False(restored);
            Assert.Equal(new[] { (QuarantineProgressMode.Delete, true), (QuarantineProgressMode.Restore, false), (QuarantineProgressMode.Restore, true) },
                progress.Select(p => (p.Mode, p.Success)));
            Assert.Equal(1.0, progress.Last().Progress);
            Assert.False(File.Exists(first));
            Assert.Equal(LocalEngine.Eicar, File.ReadAllText(second));
            Assert.Empty(left);
        }
    }
}
