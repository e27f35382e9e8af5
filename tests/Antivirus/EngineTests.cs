using System.IO;
using Avira.SavapiNET;
using AviraLib;
using Xunit;

namespace Security.Tests.Antivirus
{
    public class EngineTests
    {
        /// <summary>
        /// A reload keeps the real-time scanner as it was; without a fetched licence the engine
        /// does not start.
        /// </summary>
        [Fact]
        public void AReloadKeepsRealtimeOnAndNoLicenceKeepsTheEngineDown()
        {
            using (var local = new LocalEngine())
            {
                local.Engine.EnableRealtimeScanningUnsafe = true;
                local.Engine.ReloadEngine();
                Assert.True(local.Engine.IsRealtimeScannerEnabled);
                Assert.False(local.Engine.IsPendingEngineReload);
                local.Engine.EnableRealtimeScanningUnsafe = false;

                File.Delete(Path.Combine(Savapi.SavapiSdkBinPath, "licence.key"));
                var unlicensed = new AviraLib.Antivirus(1, false, false, false, 0);
                Assert.Throws<AntivirusInitLicenceDownloadException>(() => unlicensed.Initialize());
                Assert.False(unlicensed.InitialisedWithRealtimeSupport);
            }
        }
    }
}
