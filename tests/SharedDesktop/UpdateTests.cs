using System;
using System.Collections.Generic;
using System.IO;
using Engine.Win.Update;
using Microsoft.Win32;
using SharedDesktop;
using SharedDesktop.SoftwareUpdate;
using Utilizr.Info;
using Xunit;

namespace Security.Tests.Shared
{
    public class UpdateTests
    {
        public UpdateTests() => TestEnvironment.Use();

        /// <summary>
        /// Every release zip is compared against this running version, 5.15.69.
        /// </summary>
        private static readonly Version APP_VERSION = new Version(5, 15, 69);

        /// <summary>
        /// Each test zip carries this file, so its text tells which release was applied; it lands
        /// in the app directory, outside the test's local root.
        /// </summary>
        private static readonly string Probe = Path.Combine(AppInfo.AppDirectory, "update-probe.txt");

        /// <summary>
        /// Turns each update event into one word in the order raised, so a test can compare the
        /// whole sequence at once.
        /// </summary>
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
                // Two newer releases: only the newest, 5.16.0, should end up applied.
                Local.Zip(Path.Combine(stream, "5.15.70.zip"), ("update-probe.txt", "5.15.70"));
                Local.Zip(Path.Combine(stream, "5.16.0.zip"), ("update-probe.txt", "5.16.0"));
                var manager = new UpdateManager(new WinUpdateHandler(), APP_VERSION, false);
                var events = Record(manager);
                var statusTexts = new List<string>();
                manager.UpdateStatusChanged += (u, p, status) => statusTexts.Add(status.ToTranslatable().English);

                try
                {
                    manager.CheckForUpdates(Settings.Instance.ReleaseStream, true);

                    Assert.Equal(new[] { "checking", "found", "applying", "updated" }, events);
                    Assert.Equal("5.16.0", File.ReadAllText(Probe));
                    // After a successful update the Data value under the brand's key holds the
                    // installed version.
                    using (var key = Registry.LocalMachine.OpenSubKey(@"Software\" + Branding.Desktop.Config.Instance.BrandName))
                        Assert.Equal("5.16.0", key.GetValue("Data"));
                    Assert.Contains(fo.gk.Fe(), statusTexts);
                    Assert.Contains(fo.gk.FF(), statusTexts);
                    Assert.False(Directory.Exists(Updates.Instance.WorkingDirectory));
                }
                finally
                {
                    // The probe outlives the local root, so it is deleted even when an assert
                    // fails.
                    File.Delete(Probe);
                }
            }
        }

        [Fact]
        public void OnlyANewerOrARepairReleaseIsAppliedAndFailuresAreReported()
        {
            using (var local = new Local())
            {
                string stream = Path.Combine(local.Root, "releases", fo.gk.Eb());
                // 5.15.69 equals the running version, so a plain check reports no update.
                Local.Zip(Path.Combine(stream, "5.15.69.zip"), ("update-probe.txt", "same"));
                var manager = new UpdateManager(new WinUpdateHandler(), APP_VERSION, false);
                var events = Record(manager);

                manager.CheckForUpdates(fo.gk.Eb(), false);
                Assert.Equal(new[] { "checking", "none" }, events);

                // The same major.minor.build is a repair when asked for; declining it installs nothing.
                events.Clear();
                // Refusing the update stops the run after "found": nothing is applied and no probe
                // file appears.
                manager.AllowUpdate += u => false;
                manager.CheckForUpdates(fo.gk.Eb(), false, allowSameVersionForRepair: true);
                Assert.Equal(new[] { "checking", "found" }, events);
                Assert.False(File.Exists(Probe));
                Assert.False(Updates.Instance.LastRepairUpdateAtLeast24HoursOld);

                // A stream the manifest lacks, an unreachable server and a refused check.
                events.Clear();
                Directory.Delete(stream, true);
                manager.CheckForUpdates(fo.gk.Eb(), false);
                // Disposing the local API leaves the next check with no server to reach.
                local.Api.Dispose();
                manager.CheckForUpdates(fo.gk.Eb(), false);
                Assert.Equal(new[] { "checking", "failed", "checking", "failed" }, events);

                events.Clear();
                // A refused check raises only "checking", even with the second argument set to
                // true.
                manager.AllowCheckForUpdate += u => false;
                manager.CheckForUpdates(fo.gk.Eb(), true);
                Assert.Equal(new[] { "checking" }, events);
            }
        }
    }
}
