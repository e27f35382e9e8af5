using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Engine.Win.ipc;
using Engine.Win.ipc.SSApp;
using Security.Tests.Shared;
using SharedDesktop;
using Utilizr.IPC;
using Xunit;

namespace Security.Tests.Ipc
{
    public class SSAppServiceTests
    {
        public SSAppServiceTests() => TestEnvironment.Use();

        [Fact]
        public void AnUpdateCheckOverThePipeIsAnsweredThroughTheCallbacks()
        {
            using (var local = new Local())
            {
                // The locally offered release carries the running version, so the check should end
                // in NoUpdateRequired.
                Local.Zip(Path.Combine(local.Root, "releases", fo.gk.Eb(), global::Engine.Win.SSApp.VERSION_STRING + ".zip"), ("app.txt", "same"));
                // The server starts only after the release zip is in place.
                SingletonServiceHelper<SSAppService, ISSAppService, ISSAppServiceCallbacks>.StartServer(nameof(SSAppServiceTests));
                var callbacks = SSAppServiceCallbacks.Instance;
                var events = new List<string>();
                using (var answered = new ManualResetEventSlim())
                {
                    SharedDesktop.SoftwareUpdate.UpdateEventHandler onChecking = u => events.Add("checking");
                    SharedDesktop.SoftwareUpdate.UpdateEventHandler onNone = u => { events.Add("none"); answered.Set(); };
                    callbacks.CheckingForUpdates += onChecking;
                    callbacks.NoUpdateRequired += onNone;
                    try
                    {
                        bool started = false;
                        IpcClients.EndInvoke(IpcClients.Invoke<ISSAppService>(s => started = s.Wrapper().CheckForUpdates(Settings.Instance.ReleaseStream, true, false)));

                        Assert.True(started);
                        Assert.True(answered.Wait(TimeSpan.FromSeconds(20)));
                        // Checking must be announced before the answer, with nothing else in
                        // between.
                        Assert.Equal(new[] { "checking", "none" }, events);
                    }
                    finally
                    {
                        callbacks.CheckingForUpdates -= onChecking;
                        callbacks.NoUpdateRequired -= onNone;
                        // The server is stopped here, inside the using of local, so it is gone
                        // before local is disposed.
                        SingletonServiceHelper<SSAppService, ISSAppService, ISSAppServiceCallbacks>.StopServer();
                    }
                }
            }
        }
    }
}
