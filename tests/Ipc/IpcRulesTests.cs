using System;
using System.Threading;
using Engine.Win.ipc;
using Engine.Win.ipc.JunkShredder;
using SystemToolsWindows.DiskCleaner;
using Utilizr.IPC;
using Xunit;

namespace Security.Tests.Ipc
{
    public class IpcRulesTests : IDisposable
    {
        /// <summary>
        /// An empty chunk is used, so each call tests only whether the service accepts the caller.
        /// </summary>
        private static readonly DiskItem[] NoItems = new DiskItem[0];

        public IpcRulesTests()
        {
            TestEnvironment.Use();
            SingletonServiceHelper<JunkShredderService, IJunkShredderService, IJunkShredderServiceCallbacks>.StartServer(nameof(IpcRulesTests));
        }

        public void Dispose()
        {
            SingletonServiceHelper<JunkShredderService, IJunkShredderService, IJunkShredderServiceCallbacks>.StopServer();
        }

        private static IpcConnection Connect()
        {
            return IpcConnection.Connect(typeof(IJunkShredderService), JunkShredderServiceCallbacks.Instance, typeof(IJunkShredderServiceCallbacks), 5000);
        }

        private static bool QueueOverIpcClients()
        {
            bool queued = false;
            // IpcClients authenticates its connection, which is why this call is expected to
            // succeed.
            IpcClients.EndInvoke(IpcClients.Invoke<IJunkShredderService>(s => queued = s.Wrapper().QueueCleanChunk(NoItems)));
            return queued;
        }

        [Fact]
        public void OnlyTheServicesOwnCallsAndConnectionsThatGaveTheKeyPass()
        {
            // A direct call on the in-process instance passes without any authentication.
            Assert.True(SingletonServiceHelper<JunkShredderService, IJunkShredderService, IJunkShredderServiceCallbacks>.Instance.Wrapper().QueueCleanChunk(NoItems));

            using (var first = Connect())
            using (var second = Connect())
            {
                var service = first.CreateProxy<IJunkShredderService>().Wrapper();
                // A fresh connection is refused until it authenticates, and a wrong key leaves it
                // refused.
                Assert.False(service.QueueCleanChunk(NoItems));
                Assert.Equal(AuthResult.Failure, service.Authenticate("wrong key"));
                Assert.False(service.QueueCleanChunk(NoItems));
                Assert.Equal(AuthResult.Success, service.Authenticate(ho.td.Gm()));
                Assert.True(service.QueueCleanChunk(NoItems));

                // Authentication belongs to one connection. The second connection never
                // authenticated, so it is still refused.
                Assert.False(second.CreateProxy<IJunkShredderService>().Wrapper().QueueCleanChunk(NoItems));
            }
        }

        /// <summary>
        /// This stops the server and waits up to 5 seconds for the receiver's Disconnected event.
        /// It returns whether that event came. The receiver must have an event named Disconnected
        /// of type EventHandler, or GetEvent returns null and adding the handler throws.
        /// </summary>
        internal static bool StopAndWaitForTheReceiver<TService, TInterface, TCallbacks>(object receiver)
            where TService : class, TInterface
        {
            var disconnectedEvent = receiver.GetType().GetEvent("Disconnected");
            using (var disconnected = new ManualResetEventSlim())
            {
                EventHandler onDisconnected = (s, e) => disconnected.Set();
                disconnectedEvent.AddEventHandler(receiver, onDisconnected);
                SingletonServiceHelper<TService, TInterface, TCallbacks>.StopServer();
                bool told = disconnected.Wait(TimeSpan.FromSeconds(5));
                // The handler is removed before returning, so it never fires during a later test.
                disconnectedEvent.RemoveEventHandler(receiver, onDisconnected);
                return told;
            }
        }

        private static bool StopAndWaitForTheReceiver()
        {
            return StopAndWaitForTheReceiver<JunkShredderService, IJunkShredderService, IJunkShredderServiceCallbacks>(JunkShredderServiceCallbacks.Instance);
        }

        [Fact]
        public void TheReceiverIsToldWhenTheServiceStopsOrCannotBeReachedAndTheNextCallConnectsAgain()
        {
            Assert.True(QueueOverIpcClients());
            Assert.True(StopAndWaitForTheReceiver());

            // A second round shows that the next call after a restart connects again.
            SingletonServiceHelper<JunkShredderService, IJunkShredderService, IJunkShredderServiceCallbacks>.StartServer(nameof(IpcRulesTests));
            Assert.True(QueueOverIpcClients());
            Assert.True(StopAndWaitForTheReceiver());

            bool told = false;
            EventHandler onDisconnected = (s, e) => told = true;
            JunkShredderServiceCallbacks.Instance.Disconnected += onDisconnected;
            // With the server stopped, the call throws, yet the receiver must still get
            // Disconnected.
            Assert.ThrowsAny<Exception>(() => QueueOverIpcClients());
            JunkShredderServiceCallbacks.Instance.Disconnected -= onDisconnected;
            Assert.True(told);
        }
    }
}
