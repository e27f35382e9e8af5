using System.IO;
using Engine.Win.ipc;
using Engine.Win.ipc.VPN;
using Utilizr.Info;
using Utilizr.IPC;
using Utilizr.Logging;
using Xunit;

namespace Security.Tests.Ipc
{
    public class VpnServiceTests
    {
        [Fact]
        public void OpenVpnStartedOverThePipeEndsAtItsOwnErrorAndTheAppGetsNoPort()
        {
            TestEnvironment.Use();
            // A tunnel device node that does not exist, so OpenVPN stops before any tunnel is made.
            string tun = Path.Combine(AppInfo.DirectoryRootPath, "no-tun");
            string config = Path.Combine(AppInfo.DirectoryRootPath, "vpn.ovpn");
            Directory.CreateDirectory(AppInfo.DirectoryRootPath);
            File.WriteAllText(config, $"dev tun\ndev-node {tun}\nifconfig 10.200.0.2 10.200.0.1\n");
            LogC.FileName = Path.Combine(AppInfo.DirectoryRootPath, "vpn.log");
            // The service is hosted in this process under the test's name so the pipe call reaches
            // it. It is stopped in finally even when the call throws.
            SingletonServiceHelper<VpnService, IVpnService, IVpnServiceCallbacks>.StartServer(nameof(VpnServiceTests));
            int port = 0;
            try
            {
                IpcClients.EndInvoke(IpcClients.Invoke<IVpnService>(vpn => port = vpn.Wrapper().RunOpenVpnWithConfigFile("127.0.0.1", config)));
            }
            finally
            {
                SingletonServiceHelper<VpnService, IVpnService, IVpnServiceCallbacks>.StopServer();
                // The log is flushed before its file name is cleared, so every line is on disk
                // when the file is read below.
                LogC.Flush();
                LogC.FileName = null;
            }

            // -1 is the port handed back on failure. The log lines below tie that failure to
            // OpenVPN's own exit, not to the pipe.
            Assert.Equal(-1, port);
            string log = File.ReadAllText(Path.Combine(AppInfo.DirectoryRootPath, "vpn.log"));
            Assert.Contains("[Error] openvpnservice: RunOpenVpnWithConfigFile", log);
            Assert.Contains("OpenVpnException: OpenVPN exited with code 1: ", log);
            Assert.Contains("ERROR: Cannot open TUN/TAP dev " + tun, log);
        }
    }
}
