using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Engine.Win.ipc;
using Engine.Win.ipc.UrlBlock;
using Xunit;

namespace Security.Tests.Service
{
    public class ConsoleRunTests
    {
        private static readonly string LogFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Security", "logs", StringTables.StringTable.StringEntry3());

        [Fact]
        public void TheConsoleRunServesTheEndpointsUntilItIsStopped()
        {
            File.Delete(LogFile);
            var start = new ProcessStartInfo("mono", "SecurityService.exe " + StringTables.StringTable.StringEntry12())
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var running = new ManualResetEventSlim())
            using (var service = Process.Start(start))
            {
                service.OutputDataReceived += (s, e) => { if (e.Data == StringTables.StringTable.StringEntry34()) running.Set(); };
                service.BeginOutputReadLine();
                service.BeginErrorReadLine();
                try
                {
                    Assert.True(running.Wait(TimeSpan.FromSeconds(60)));

                    GetStateResult state = null;
                    IpcClients.EndInvoke(IpcClients.Invoke<IUrlBlockerService>(s => state = s.Wrapper().GetState()));
                    Assert.Null(state.Error);
                    Assert.False(state.IsEnabled);
                }
                finally
                {
                    service.Kill();
                    service.WaitForExit();
                }
            }
            Assert.Equal(7, File.ReadLines(LogFile).Count(l => l.Contains("IPC: Serving ")));
        }
    }
}
