using System;
using System.Collections.Generic;
using System.Threading;
using Engine.Win.ipc;
using Engine.Win.ipc.UrlBlock;
using Engine.Win.UrlBlock;
using Security.Tests.Engine;
using SharedDesktop.Model;
using Utilizr.Collections;
using Utilizr.Conversion;
using Utilizr.IPC;
using Xunit;

namespace Security.Tests.Ipc
{
    public class UrlBlockerServiceTests : IDisposable
    {
        public UrlBlockerServiceTests()
        {
            TestEnvironment.Use();
            WebShieldTests.NoDriverInstalledYet();
            // An earlier, still fresh answer of the classification service.
            new PersistentDictionary<UrlCacheItem>("UrlCache").Add("bad.example", new UrlCacheItem { Category = "adult", Timestamp = DateTime.UtcNow.ToUnixTimestamp() });
            SingletonServiceHelper<UrlBlockerService, IUrlBlockerService, IUrlBlockerServiceCallbacks>.StartServer(nameof(UrlBlockerServiceTests));
        }

        public void Dispose()
        {
            IpcRulesTests.StopAndWaitForTheReceiver<UrlBlockerService, IUrlBlockerService, IUrlBlockerServiceCallbacks>(UrlBlockerServiceCallbacks.Instance);
        }

        /// <summary>
        /// The service's result is returned after the call has ended. If the call never ran, the
        /// default of T is returned.
        /// </summary>
        private static T Call<T>(Func<IUrlBlockerServiceWrapper, T> call)
        {
            T result = default(T);
            IpcClients.EndInvoke(IpcClients.Invoke<IUrlBlockerService>(s => result = call(s.Wrapper())));
            return result;
        }

        [Fact]
        public void TheWebShieldIsSwitchedOnOverThePipeAndTheAppIsToldOfABlockedSite()
        {
            var callbacks = UrlBlockerServiceCallbacks.Instance;
            var told = new List<string>();
            var blocked = new List<UrlBlockedEventArgs>();
            EventHandler onEnabled = (s, e) => told.Add("on"), onDisabled = (s, e) => told.Add("off");
            EventHandler<UrlBlockedEventArgs> onBlocked = (s, e) => blocked.Add(e);
            callbacks.Enabled += onEnabled;
            callbacks.Disabled += onDisabled;
            callbacks.UrlBlocked += onBlocked;
            try
            {
                Assert.Null(Call(s => s.Enable()));
                Assert.True(Call(s => s.GetState()).IsEnabled);

                // Both visits to the cached site are refused, but only one UrlBlocked event may
                // reach the app, as the single check below shows.
                Assert.False(WebShieldTests.Visit("bad.example"));
                Assert.False(WebShieldTests.Visit("bad.example"));

                Assert.Null(Call(s => s.Disable()));
                Assert.False(Call(s => s.GetState()).IsEnabled);
            }
            finally
            {
                callbacks.Enabled -= onEnabled;
                callbacks.Disabled -= onDisabled;
                callbacks.UrlBlocked -= onBlocked;
            }

            Assert.Equal(new[] { "on", "off" }, told);
            var site = Assert.Single(blocked);
            // The cached "adult" category arrives as UrlCategory.Adult on port 443. IsWarning is
            // false, so this is a block rather than a warning.
            Assert.Equal(new object[] { "bad.example", 443, UrlCategory.Adult, false }, new object[] { site.Url, site.Port, site.Category, site.IsWarning });
        }

        [Fact]
        public void ASiteBlacklistedTwiceIsStoredOnceUnderItsDomain()
        {
            // The scheme and www are stripped. The second form differs only in case and in having
            // no www, so it maps to the same domain: AlreadyExists is set and nothing changes.
            var first = Call(s => s.BlacklistUrl("https://www.listed.example"));
            var second = Call(s => s.BlacklistUrl("LISTED.example"));

            Assert.True(first.ChangeApplied);
            Assert.Equal("listed.example", first.ModifiedDomain);
            Assert.False(second.ChangeApplied);
            Assert.True(second.AlreadyExists);
            Assert.Contains("listed.example", Call(s => s.GetBlacklist()).Urls);
        }
    }
}
