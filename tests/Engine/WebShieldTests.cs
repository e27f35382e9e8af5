using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using CyleRia.User;
using Engine.Win.ipc.UrlBlock;
using Engine.Win.UrlBlock;
using nfapinet;
using pfapinet;
using Utilizr.Collections;
using Utilizr.Conversion;
using Utilizr.Info;
using Xunit;

namespace Security.Tests.Engine
{
    public class WebShieldTests
    {
        private static readonly string WindowsDir = Path.Combine(AppInfo.DirectoryRootPath, "windows");

        static WebShieldTests()
        {
            TestEnvironment.Use();
            // The filter driver is installed into %windir%\System32\drivers from the copy shipped
            // beside the app.
            Environment.SetEnvironmentVariable("windir", WindowsDir);
            Directory.CreateDirectory(Path.Combine(WindowsDir, "System32", "drivers"));
            Details.Instance.Id = "user-1";
        }

        internal static void NoDriverInstalledYet()
        {
            // Deleting the driver makes Enable go through the install path each time.
            File.Delete(Path.Combine(WindowsDir, "System32", "drivers", "webshieldfilter.sys"));
        }

        private static UrlBlocker Start(UrlBlocker blocker)
        {
            NoDriverInstalledYet();
            blocker.Enable();
            return blocker;
        }

        internal static bool Visit(string host)
        {
            // Connects on port 443 and sends a TLS handshake; true means not blocked. In the stub
            // a handshake also passes when no SSL part-check filter was added.
            ulong id = NFAPI.Connect(4242, "SOLOBrowser.exe", new IPEndPoint(IPAddress.Parse("203.0.113.7"), 443), out _);
            return PFAPI.SendTlsHandshake(id, host);
        }

        [Fact]
        public void ABadSiteIsBlockedAndAWhitelistedOnePasses()
        {
            // Earlier answers of the classification service, still fresh.
            var classified = new PersistentDictionary<UrlCacheItem>("UrlCache");
            // good.example is classified as adult too, so only the whitelist entry lets it pass.
            foreach (var url in new[] { "bad.example", "http://bad.example/page", "http://[2606:4700::1111]/page", "good.example" })
                classified.Add(url, new UrlCacheItem { Category = "adult", Timestamp = DateTime.UtcNow.ToUnixTimestamp() });

            var blocker = new UrlBlocker();
            var blocked = new List<UrlBlockedEventArgs>();
            blocker.UrlBlocked += (s, e) => blocked.Add(e);
            // The whitelist entry uses the https scheme, yet it is expected to match the bare host
            // name.
            blocker.WhitelistUrl("https://good.example", out _, out _);
            Start(blocker);
            try
            {
                Assert.False(Visit("bad.example"));
                Assert.True(Visit("good.example"));
                Assert.Equal(new[] { "bad.example" }, blocked.ConvertAll(b => b.Url));
                // The port comes from the TLS connection on 443.
                Assert.Equal(443, blocked[0].Port);

                foreach (var host in new[] { "bad.example", "[2606:4700::1111]" })
                {
                    ulong httpId = NFAPI.Connect(4242, "SOLOBrowser.exe", new IPEndPoint(IPAddress.Parse("203.0.113.7"), 80), out _);
                    Assert.False(PFAPI.SendHttpRequest(httpId, "GET /page HTTP/1.1", new PFHeader { { "Host", host } }));
                }
                // One block from TLS plus two from HTTP.
                Assert.Equal(3, blocked.Count);
            }
            finally
            {
                blocker.Disable();
            }
        }

        [Fact]
        public void SafeAnswersAndSafeDomainsPassAndLowTrustSitesAreOnlyWarnedAbout()
        {
            var classified = new PersistentDictionary<UrlCacheItem>("UrlCache");
            // r1.gvt2.com is classified as adult but is expected to pass as a safe domain;
            // "default" is a safe answer.
            foreach (var site in new[] { ("plain.example", "default"), ("r1.gvt2.com", "adult"), ("shady.example", "low_trust") })
                classified.Add(site.Item1, new UrlCacheItem { Category = site.Item2, Timestamp = DateTime.UtcNow.ToUnixTimestamp() });

            var blocker = new UrlBlocker();
            var events = new List<UrlEventArgs>();
            blocker.UrlBlocked += (s, e) => events.Add(e);
            blocker.UrlWarning += (s, e) => events.Add(e);
            Start(blocker);
            try
            {
                Assert.True(Visit("plain.example"));
                Assert.True(Visit("r1.gvt2.com"));
                Assert.Empty(events);

                // A low-trust site only raises a warning until BlockLowTrustSites is set; after
                // that it is blocked, hence warning true then false.
                Assert.True(Visit("shady.example"));
                blocker.BlockLowTrustSites = true;
                Assert.False(Visit("shady.example"));
                Assert.Equal(new[] { true, false }, events.ConvertAll(e => e.IsWarning));
            }
            finally
            {
                blocker.Disable();
            }
        }

        [Fact]
        public void TheUsersListsAreKeptAcrossRestarts()
        {
            // The user domain file is deleted and reloaded so both lists start empty.
            File.Delete(Path.Combine(AppInfo.DataDirectory, "UrlBlockUserDomains.dat"));
            UserDomains.ReloadInstance();

            var blocker = new UrlBlocker();
            Assert.True(blocker.WhitelistUrl("https://www.good.example", out string validated, out _));
            Assert.Equal("good.example", validated);
            // Matching ignores case, so this counts as a duplicate: false with exists set.
            Assert.False(blocker.WhitelistUrl("GOOD.example", out _, out bool exists));
            Assert.True(exists);
            Assert.True(blocker.BlacklistUrl("bad.example", out _, out _));

            // Reloading from disk stands in for a restart.
            UserDomains.ReloadInstance();
            var restarted = new UrlBlocker();
            Assert.Equal(new[] { "good.example" }, restarted.GetWhitelist());
            Assert.Equal(new[] { "bad.example" }, restarted.GetBlacklist());
            // A whitelisted domain covers every path under it.
            Assert.True(restarted.UrlIsSafe("good.example/some/page", out _));

            Assert.True(restarted.RemoveWhitelistUrl("Good.Example"));
            UserDomains.ReloadInstance();
            Assert.Empty(new UrlBlocker().GetWhitelist());
        }
    }
}
