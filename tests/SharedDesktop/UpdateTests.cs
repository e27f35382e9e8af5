using System;
using System.Collections.Generic;
using System.IO;
using CyleRia.Api.Requests;
using SharedDesktop;
using SharedDesktop.SoftwareUpdate;
using Xunit;

namespace Security.Tests.Shared
{
    public class UpdateTests
    {
        public UpdateTests() => TestEnvironment.Use();

        private static readonly Version APP_VERSION = new Version(5, 15, 69);

        private class FolderUpdateHandler : IUpdateHandler
        {
            private readonly string _installDir;
            public event UpdateStatusHandler UpdateStatusChanged;
            public VersionItem Installed { get; private set; }

            public FolderUpdateHandler(string installDir) => _installDir = installDir;

            public void Update(VersionItem newVersion, bool isUserInitiated)
            {
                string zip = FileDownloader.DownloadFile(newVersion.url, Path.Combine(_installDir + ".download", "update.zip"),
                    p => UpdateStatusChanged?.Invoke(isUserInitiated, p, UpdateProgressStatus.Download));
                FileDownloader.ExtractFile(_installDir, zip, (p, done, total) => UpdateStatusChanged?.Invoke(isUserInitiated, p, UpdateProgressStatus.UpdateExtraction), false);
                Installed = newVersion;
            }
        }

        private static List<string> Record(UpdateManager manager)
        {
            var events = new List<string>();
            manager.CheckingForUpdates += u => events.Add("checking");
            manager.UpdatesFound += u => events.Add("found");
            manager.NoUpdateRequired += u => events.Add("none");
            manager.ApplyingUpdate += u => events.Add("applying");
            manager.UpdateFailed += (u, message) => events.Add("failed");
            manager.UpdatedSuccessfully += u => events.Add("updated");
            return events;
        }

        [Fact]
        public void AnUpdateIsFoundAndAppliedFromTheReleaseManifest()
        {
            using (var local = new Local())
            {
                // The stored stream is not one the updater knows, so it checks its default one.
                string stream = Path.Combine(local.Root, "releases", fo.gk.Eb());
                Local.Zip(Path.Combine(stream, "5.15.70.zip"), ("app.txt", "5.15.70"));
                Local.Zip(Path.Combine(stream, "5.16.0.zip"), ("app.txt", "5.16.0"));
                var handler = new FolderUpdateHandler(Path.Combine(local.Root, "install"));
                var manager = new UpdateManager(handler, APP_VERSION, false);
                var events = Record(manager);
                var statusTexts = new List<string>();
                manager.UpdateStatusChanged += (u, p, status) => statusTexts.Add(status.ToTranslatable().English);

                manager.CheckForUpdates(Settings.Instance.ReleaseStream, true);

                Assert.Equal(new[] { "checking", "found", "applying", "updated" }, events);
                Assert.Equal("5.16.0", handler.Installed.version);
                Assert.Equal("5.16.0", File.ReadAllText(Path.Combine(local.Root, "install", "app.txt")));
                Assert.Contains(fo.gk.Fe(), statusTexts);
                Assert.Contains(fo.gk.FF(), statusTexts);
            }
        }

        [Fact]
        public void OnlyANewerOrARepairReleaseIsAppliedAndFailuresAreReported()
        {
            using (var local = new Local())
            {
                string stream = Path.Combine(local.Root, "releases", fo.gk.Eb());
                Local.Zip(Path.Combine(stream, "5.15.69.zip"), ("app.txt", "same"));
                var handler = new FolderUpdateHandler(Path.Combine(local.Root, "install"));
                var manager = new UpdateManager(handler, APP_VERSION, false);
                var events = Record(manager);

                manager.CheckForUpdates(fo.gk.Eb(), false);
                Assert.Equal(new[] { "checking", "none" }, events);

                // The same major.minor.build is a repair when asked for; declining it installs nothing.
                events.Clear();
                manager.AllowUpdate += u => false;
                manager.CheckForUpdates(fo.gk.Eb(), false, allowSameVersionForRepair: true);
                Assert.Equal(new[] { "checking", "found" }, events);
                Assert.Null(handler.Installed);
                Assert.False(Updates.Instance.LastRepairUpdateAtLeast24HoursOld);

                // A stream the manifest lacks, an unreachable server and a refused check.
                events.Clear();
                Directory.Delete(stream, true);
                manager.CheckForUpdates(fo.gk.Eb(), false);
                local.Api.Dispose();
                manager.CheckForUpdates(fo.gk.Eb(), false);
                Assert.Equal(new[] { "checking", "failed", "checking", "failed" }, events);

                events.Clear();
                manager.AllowCheckForUpdate += u => false;
                manager.CheckForUpdates(fo.gk.Eb(), true);
                Assert.Equal(new[] { "checking" }, events);
            }
        }
    }
}
