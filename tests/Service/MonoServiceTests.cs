using System;
using System.Diagnostics;
using System.IO;
using Engine.Win.ipc;
using Engine.Win.ipc.UrlBlock;
using Xunit;

namespace Security.Tests.Service
{
    public class MonoServiceTests
    {
        [Fact]
        public void TheServiceHostedByMonoServiceServesTheEndpointsAndStops()
        {
            // mono-service writes its process id to this lock file. The file is deleted first so a
            // stale id is never read.
            string lockFile = Path.Combine(Path.GetTempPath(), "SecurityServiceTests.lock");
            File.Delete(lockFile);
            var start = new ProcessStartInfo("mono-service", "--no-daemon -l:" + lockFile + " SecurityService.exe")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var service = Process.Start(start))
            {
                service.BeginOutputReadLine();
                service.BeginErrorReadLine();
                try
                {
                    GetStateResult state = null;
                    // Up to 12 attempts. Failures on the first 11 are swallowed while the service
                    // starts, and the 12th propagates.
                    for (int attempt = 0; state == null && attempt < 12; attempt++)
                    {
                        try
                        {
                            IpcClients.EndInvoke(IpcClients.Invoke<IUrlBlockerService>(s => state = s.Wrapper().GetState()));
                        }
                        catch (Exception) when (attempt < 11)
                        {
                        }
                    }
                    Assert.Null(state.Error);

                    // Signalling the id from the lock file is the normal stop path. The service
                    // must exit within 30 s.
                    Process.Start("kill", File.ReadAllText(lockFile).Trim()).WaitForExit();
                    Assert.True(service.WaitForExit(30000));
                }
                finally
                {
                    if (!service.HasExited)
                        service.Kill();
                }
            }
        }
    }
}
