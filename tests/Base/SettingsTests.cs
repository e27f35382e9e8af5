using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SharedDesktop;
using SharedDesktop.SoftwareUpdate;
using Utilizr.Conversion;
using Utilizr.Info;
using Xunit;

namespace Security.Tests.Base
{
    public class SettingsTests
    {
        public SettingsTests() => TestEnvironment.Use();

        private static string UpdatesFile => Path.Combine(AppInfo.DataDirectory, "updates.json");

        [Fact]
        public void UpdatesAreSavedToTheirFileAndReadBack()
        {
            Updates.Start();
            Updates.Instance.AppUpdateTransactions.Add(new UpdateTransaction("a.dll", "a.dll.bak"));
            Updates.SaveInstance();
            Assert.True((bool)JObject.Parse(File.ReadAllText(UpdatesFile))["IsUpdating"]);

            Updates.Finish(error: true);
            var json = JObject.Parse(File.ReadAllText(UpdatesFile));
            json["LastRepairUpdateUtc"] = DateTime.UtcNow.AddHours(-1).ToUnixTimestamp();
            File.WriteAllText(UpdatesFile, json.ToString());
            Updates.ReloadInstance();

            Assert.False(Updates.Instance.IsUpdating);
            Assert.Equal("a.dll.bak", Updates.Instance.AppUpdateTransactions.Single().BackupFile);
            Assert.False(Updates.Instance.LastRepairUpdateAtLeast24HoursOld);

            Updates.Finish();
            Updates.ReloadInstance();
            Assert.Empty(Updates.Instance.AppUpdateTransactions);
        }

        [Fact]
        public void AnUnreadableFileLeavesTheDefaults()
        {
            File.WriteAllText(UpdatesFile, "{ not json");
            Updates.ReloadInstance();
            Assert.False(Updates.Instance.IsUpdating);
            Assert.Empty(Updates.Instance.AppUpdateTransactions);
        }
    }
}
