using System;
using System.IO;
using Avira.SavapiNET;
using AviraLib;
using Xunit;

namespace Security.Tests.Antivirus
{
    public class EngineTests
    {
        [Fact]
        public void WithoutALicenceTheEngineNeitherStartsNorReloads()
        {
            TestEnvironment.Use();
            Directory.CreateDirectory(Savapi.SavapiSdkBinPath);
            File.WriteAllText(Path.Combine(Savapi.SavapiSdkBinPath, "defs.vdf"), "definitions");
            File.Delete(Path.Combine(Savapi.SavapiSdkBinPath, "licence.key"));
            var engine = new AviraLib.Antivirus(sdkProduct: 1, setWhitelist: false, lowestScanSeverity: false, apcIsAllowed: false, testModeDetectionThreshold: 0);

            Assert.Throws<AntivirusInitLicenceDownloadException>(() => engine.Initialize());
            Assert.Throws<AntivirusInitLicenceDownloadException>(() => engine.ReloadEngine());
            Assert.False(engine.InitialisedWithRealtimeSupport);
            Assert.Throws<InvalidOperationException>(() => engine.EnableRealtimeScanningUnsafe = true);
        }
    }
}
