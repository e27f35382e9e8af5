using System.Collections.Generic;
using Engine.Win.WIFIWatcher;
using Xunit;

namespace Security.Tests.Engine
{
    public class WifiWatcherTests
    {
        private class Watcher : WifiWatcher
        {
            public List<NetworkItem> Found;

            protected override void OnConnectionDetected(NetworkItem item)
            {
                (Found = Found ?? new List<NetworkItem>()).Add(item);
                base.OnConnectionDetected(item);
            }
        }

        [Fact]
        public void ANewInsecureNetworkIsReported()
        {
            WlanClient.AdapterPresent = true;
            // Office is secure and Cafe is not; only the insecure network should be reported.
            WlanClient.Join("Office", true);
            WlanClient.Join("Cafe", false);
            try
            {
                var watcher = new Watcher();

                var found = Assert.Single(watcher.Found);
                Assert.Equal("Cafe", found.SSID);
                Assert.False(found.SecureConnection);
                Assert.False(watcher.IsWifiSecure);
            }
            finally
            {
                // WlanClient is static, so its state is reset for later tests.
                WlanClient.Leave();
                WlanClient.AdapterPresent = false;
            }
        }
    }
}
