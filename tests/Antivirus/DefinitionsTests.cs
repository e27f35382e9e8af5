using System;
using System.IO;
using System.Threading;
using Avira.SavapiNET;
using AviraLib;
using Utilizr;
using Xunit;

namespace Security.Tests.Antivirus
{
    public class DefinitionsTests
    {
        /// <summary>
        /// The updater here is no program signed by the engine's maker, so the update ends before
        /// it starts, reported as failed.
        /// </summary>
        [Fact]
        public void AnUpdateWithoutTheSignedUpdaterIsReportedAsFailed()
        {
            using (var local = new LocalEngine())
            {
                File.WriteAllText(Path.Combine(Savapi.SavapiSdkBinPath, DefinitionsUpdater.UpdaterName), "not signed");
                UpdateFinishedEventArgs finished = null;
                local.Engine.DefinitionsUpdated += (s, e) => finished = e;

                local.Engine.UpdateVirusDefinitions();

                Assert.True(local.Engine.UpdatingDone.WaitOne(0));
                Assert.False(local.Engine.IsUpdatingDefinitions);
                Assert.Equal(UpdateResult.Failed, finished.Result);
                Assert.Equal(0, Loadable<AntivirusConfig>.Instance.DefinitionsUpdatedUtc);
            }
        }

        /// <summary>
        /// Only a run that updated or found nothing to update moves the time of the last update.
        /// </summary>
        [Fact]
        public void TheUpdatersExitCodeDecidesWhetherTheUpdateTimeMoves()
        {
            using (var local = new LocalEngine())
            {
                var updater = new DefinitionsUpdater();
                UpdateFinishedEventArgs finished = null;
                updater.DefinitionsUpdated += (s, e) => finished = e;

                updater.UpdateDefinitions("/bin/sh", "-c \"exit 3\"");
                LocalEngine.Wait(updater.UpdatingDone);
                Assert.Equal((UpdateResult)3, finished.Result);
                Assert.Equal(0, Loadable<AntivirusConfig>.Instance.DefinitionsUpdatedUtc);

                updater.UpdateDefinitions("/bin/sh", "-c \"exit 1\"");
                LocalEngine.Wait(updater.UpdatingDone);
                Assert.Equal(UpdateResult.NothingUpdated, finished.Result);
                Assert.True((DateTime.UtcNow - AviraLib.Antivirus.GetDatabaseLastUpdateUtc()).TotalMinutes < 1);
            }
        }
    }
}
