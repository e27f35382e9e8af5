using System.IO;
using CyleRia.Api;
using Engine.Win;
using Utilizr.Info;
using Utilizr.OpenVPN;
using Xunit;

namespace Security.Tests.Engine
{
    public class OpenVpnTests
    {
        [Fact]
        public void OpenVpnStartsWithTheStoredConfigAndItsErrorIsReported()
        {
            TestEnvironment.Use();
            // A point-to-point configuration as the account's API would hand it, on a tunnel
            // device node that does not exist.
            string tun = Path.Combine(AppInfo.DirectoryRootPath, "no-tun");
            VpnSecrets.Instance.OpenVpnConfig = $"dev tun\ndev-node {tun}\nifconfig 10.200.0.2 10.200.0.1\n";

            string config = VpnConfigHandlers.OvpnConfigFileHandler();
            Assert.Equal(VpnSecrets.Instance.OpenVpnConfig, File.ReadAllText(config));

            var ex = Assert.Throws<OpenVpnException>(() => ProcessManager.LaunchOpenVPNWithConfig("127.0.0.1", config, null, null, 30, null, 1194, "udp"));
            Assert.Contains("Cannot open TUN/TAP dev " + tun, ex.Message);
        }
    }
}
