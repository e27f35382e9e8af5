using System.IO;
using SharedDesktop;
using Utilizr.Info;
using Xunit;

namespace Security.Tests.Base
{
    public class SettingsTests
    {
        public SettingsTests() => TestEnvironment.Use();

        private static string UpdatesFile => Path.Combine(AppInfo.DataDirectory, "updates.json");

        [Fact]
        public void AnUnreadableFileLeavesTheDefaults()
        {
            // Malformed JSON is expected to leave the defaults rather than throw.
            File.WriteAllText(UpdatesFile, "{ not json");
            Updates.ReloadInstance();
            Assert.False(Updates.Instance.IsUpdating);
            Assert.Empty(Updates.Instance.AppUpdateTransactions);
        }
    }
}
