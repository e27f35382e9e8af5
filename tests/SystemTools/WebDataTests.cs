using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using SystemToolsWindows;
using SystemToolsWindows.WebData;
using SystemToolsWindows.WebData.Implementation;
using Utilizr.Info;
using Xunit;

namespace Security.Tests.SystemTools
{
    public class WebDataTests : IDisposable
    {
        private const string Sid = "S-1-5-21-777-sysB";
        private readonly string _root;
        private readonly string _appData;
        private readonly string _localAppData;
        private readonly string _cookies;
        private readonly string _programFiles;
        /// <summary>
        /// Captured before the constructor replaces it, so Dispose can restore the machine's own
        /// value.
        /// </summary>
        private readonly string _oldProgramFiles = Environment.GetEnvironmentVariable("ProgramW6432");

        public WebDataTests()
        {
            TestEnvironment.Use();
            _root = Path.Combine(AppInfo.DataDirectory, "webdata");
            if (Directory.Exists(_root))
                Directory.Delete(_root, true);
            _appData = Directory.CreateDirectory(Path.Combine(_root, "Roaming")).FullName;
            _localAppData = Directory.CreateDirectory(Path.Combine(_root, "Local")).FullName;
            _cookies = Directory.CreateDirectory(Path.Combine(_root, "Cookies")).FullName;
            _programFiles = Directory.CreateDirectory(Path.Combine(_root, "Program Files")).FullName;
            // Browser detection looks under ProgramW6432, so only the test's Program Files folder
            // is seen.
            Environment.SetEnvironmentVariable("ProgramW6432", _programFiles);

            // The AppData, Local AppData and Cookies values point the code under test at the
            // folders made above.
            using (var shellFolders = Registry.LocalMachine.CreateSubKey(ResourceStrings.f()))
            {
                shellFolders.SetValue("AppData", _appData);
                shellFolders.SetValue("Local AppData", _localAppData);
                shellFolders.SetValue("Cookies", _cookies);
            }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ProgramW6432", _oldProgramFiles);
            Registry.LocalMachine.DeleteSubKeyTree(ResourceStrings.f(), false);
            // This key is created only by the default-browser test; passing false makes deleting
            // it a no-op when it is absent.
            Registry.LocalMachine.DeleteSubKeyTree(ResourceStrings.e(), false);
            Registry.Users.DeleteSubKeyTree(Sid, false);
        }

        private static string Touch(string path, string text = "x")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        private string FirefoxProfile => Path.Combine(_appData, @"Mozilla\Firefox\Profiles", "k2x9.default-release");

        private string ChromeProfile => Path.Combine(_localAppData, "Google", "Chrome", "User Data", "Default");

        [Fact]
        public void InstalledBrowsersAreListedAndTheirHistoryAndCookiesCleared()
        {
            // Each executable makes its browser count as installed; the list comes back in this
            // order.
            Touch(Path.Combine(_programFiles, "Mozilla Firefox", "firefox.exe"));
            Touch(Path.Combine(_programFiles, "Google", "Chrome", "Application", "chrome.exe"));
            Touch(Path.Combine(_programFiles, @"Microsoft\Edge\Application", "msedge.exe"));
            var places = Touch(Path.Combine(FirefoxProfile, "places.sqlite"));
            var firefoxCookies = Touch(Path.Combine(FirefoxProfile, "cookies.sqlite"));
            var history = Touch(Path.Combine(ChromeProfile, "History"));
            var historyJournal = Touch(Path.Combine(ChromeProfile, "History-journal"));
            var chromeCookies = Touch(Path.Combine(ChromeProfile, "Network", "Cookies"));
            // Preferences must survive both history and cookie cleaning.
            var preferences = Touch(Path.Combine(ChromeProfile, "Preferences"));
            var edgeHistory = Touch(Path.Combine(_localAppData, @"Packages\Microsoft.MicrosoftEdge_8wekyb3d8bbwe\", "DefaultWrapper", "History"));

            var management = WebDataManagement.Create(Sid);
            var browsers = management.Browsers.ToList();

            Assert.Equal(new[] { Browser.Firefox, Browser.Chrome, Browser.Edge }, browsers.Select(p => p.WebBrowser).ToArray());
            Assert.Equal("Google Chrome", browsers[1].FriendlyName.English);
            Assert.True(management.CleanHistory(browsers));
            Assert.False(File.Exists(places) || File.Exists(history) || File.Exists(historyJournal) || File.Exists(edgeHistory));
            // History cleaning leaves the cookie files; only CleanCookies removes them.
            Assert.True(File.Exists(firefoxCookies) && File.Exists(chromeCookies));
            Assert.True(management.CleanCookies(browsers));
            Assert.False(File.Exists(firefoxCookies) || File.Exists(chromeCookies));
            Assert.True(File.Exists(preferences));
        }

        [Fact]
        public void InternetExplorerCookiesAreReadFromTheirFilesAndOneRemoved()
        {
            // Each cookie is nine lines ending in "*": name, value, host with path, then other
            // fields; "example.com/shop/" reads as host example.com and path /shop/. Two cookies
            // share this file.
            var siteFile = Touch(Path.Combine(_cookies, "user@example[1].txt"),
                "sid\nabc\nexample.com/\n1024\n1\n2\n3\n4\n*\n" +
                "theme\ndark\nexample.com/shop/\n1024\n1\n2\n3\n4\n*\n");
            // Cookie files in the Low subfolder are read too.
            var lowFile = Touch(Path.Combine(_cookies, "Low", "user@other[1].txt"), "id\n7\nother.org/\n0\n1\n2\n3\n4\n*\n");
            var ie = new InternetExplorerData(Sid);

            ie.TryGetCookies();

            Assert.Equal(new[] { "example.com sid /", "example.com theme /shop/", "other.org id /" },
                ie.Cookies.Select(p => $"{p.Host} {p.Name} {p.Path}").OrderBy(p => p));
            var changed = 0;
            ie.PropertyChanged += (s, e) => changed++;
            Assert.Equal(1, ie.RemoveCookie(ie.Cookies.Single(p => p.Name == "sid")));
            Assert.Equal(2, ie.CookieCount);
            Assert.True(changed > 0);
            // Removing "sid" rewrites the file with only the remaining cookie.
            Assert.Equal("theme\ndark\nexample.com/shop/\n1024\n1\n2\n3\n4\n*\n", File.ReadAllText(siteFile));

            // Removing the last cookie of a file removes the file; a cookie no longer there removes nothing.
            var last = ie.Cookies.Single(p => p.Name == "id");
            Assert.Equal(1, ie.RemoveCookie(last));
            Assert.False(File.Exists(lowFile));
            // The cookie is already gone, so nothing is removed and the count is 0.
            Assert.Equal(0, ie.RemoveCookie(last));
        }

        [Fact]
        public void TheDefaultBrowserIsToldFromTheUsersChoice()
        {
            var firefox = new FirefoxData(Sid);
            var chrome = new ChromeData(Sid);
            // With no user-choice value, no browser can be told as default, hence null.
            Assert.Null(firefox.IsDefaultBrowser());

            using (var userChoice = Registry.LocalMachine.CreateSubKey(ResourceStrings.e()))
                userChoice.SetValue(ResourceStrings.F(), "chromehtml");

            Assert.True(chrome.IsDefaultBrowser());
            Assert.False(firefox.IsDefaultBrowser());
        }

        [Fact]
        public void ExtensionsAreFoundByNameOrIdWithTheirState()
        {
            var firefox = new FirefoxData(Sid);
            var chrome = new ChromeData(Sid);
            // Before any preference file exists the lookup returns null.
            Assert.Null(chrome.HasExtensionInstalledByID("abcd", out var enabled));

            Touch(Path.Combine(FirefoxProfile, "extensions.json"),
                "{\"addons\":[{\"id\":\"adblock@example.com\",\"defaultLocale\":{\"name\":\"AdBlock Pro\"},\"active\":false}]}");
            Touch(Path.Combine(ChromeProfile, "Secure Preferences"),
                "{\"extensions\":{\"settings\":{\"abcd\":{\"manifest\":{\"name\":\"AdBlock Pro\"},\"state\":1}}}}");
            // The plain Preferences file is read as well; a non-empty disable_reasons marks "efgh"
            // as disabled, while state 1 in Secure Preferences marks "abcd" enabled.
            Touch(Path.Combine(ChromeProfile, "Preferences"),
                "{\"extensions\":{\"settings\":{\"efgh\":{\"manifest\":{\"name\":\"Other\"},\"disable_reasons\":[1]}}}}");

            // Name lookup ignores case, while the upper-case id below is not matched and leaves
            // enabled null.
            Assert.True(firefox.HasExtensionInstalledByName("adblock pro", out enabled));
            Assert.False(enabled);
            Assert.False(firefox.HasExtensionInstalledByID("ADBLOCK@example.com", out enabled));
            Assert.Null(enabled);
            Assert.True(chrome.HasExtensionInstalledByName("AdBlock Pro", out enabled));
            Assert.True(enabled);
            Assert.True(chrome.HasExtensionInstalledByID("efgh", out enabled));
            Assert.False(enabled);
            Assert.False(chrome.HasExtensionInstalledByName("Missing", out enabled));
        }

        [Fact]
        public void AChromeExtensionIsRegisteredForTheUserOnce()
        {
            var chrome = new ChromeData(Sid);

            // Registers the extension under the user's hive with an https update_url; a second
            // call for the same id throws ChromeKeyAlreadyExists.
            chrome.InstallExtensionLegit("abcdefgh");

            using (var key = Registry.Users.OpenSubKey(Sid + @"\Software\Google\Chrome\Extensions\abcdefgh"))
                Assert.StartsWith("https://", (string)key.GetValue("update_url"));
            Assert.Throws<ChromeKeyAlreadyExists>(() => chrome.InstallExtensionLegit("abcdefgh"));
        }
    }
}
