using System.IO;
using GetText;
using Utilizr.Info;
using Utilizr.Logging;
using Xunit;

namespace Security.Tests.Base
{
    public class LoggingAndTranslationTests
    {
        public LoggingAndTranslationTests() => TestEnvironment.Use();

        [Fact]
        public void BasicConfigureWritesTheLogFileFromItsLevelUp()
        {
            string file = Path.Combine(AppInfo.LogDirectory, "test.log");
            Log.BasicConfigure(file, "Tests", null, LoggingLevel.Info, null, false);
            Log.Info("Category", "scanned {0} files", 5);
            Log.Debug("Category", "below the level");
            LogC.Flush();
            LogC.FileName = null;

            string text = File.ReadAllText(file);
            Assert.Contains("Category: scanned 5 files", text);
            Assert.DoesNotContain("below the level", text);
        }

        [Fact]
        public void WithNoCatalogueAMessageTranslatesToItself()
        {
            bool changed = false;
            L.LocaleChanged += (s, e) => changed = true;
            L.SetLanguage("de");

            string text = L._("Scanned {0} files", 3);
            var translatable = L._i("%2$s of %1$s", () => L.args("all", "some"));
            var plural = L._ip("%d file", "%d files", () => 1, () => L.args(1));

            L.SetLanguage("en");

            Assert.True(changed);
            Assert.Equal("Scanned 3 files", text);
            Assert.Equal("some of all", translatable.Translation);
            Assert.Equal("1 file", plural.English);
        }
    }
}
