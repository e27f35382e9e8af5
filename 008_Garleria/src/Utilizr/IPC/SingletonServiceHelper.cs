using System;

namespace Utilizr.IPC
{
    /// <summary>
    /// Hosts one instance of a service: StartServer creates it and serves it to other processes on
    /// the pipe of its contract TInterface, while the host's own code calls it through Instance.
    /// </summary>
    public static class SingletonServiceHelper<TService, TInterface, TCallbacks>
        where TService : class, TInterface
    {
        private static IpcServer _server;

        public static TService Instance { get; private set; }

        /// <summary>
        /// A failure of the service's constructor arrives as a TargetInvocationException.
        /// </summary>
        public static void StartServer(string address)
        {
            Instance = (TService)Activator.CreateInstance(typeof(TService));
            _server = new IpcServer(address, Instance, typeof(TInterface));
            _server.Start();
        }

        public static void StopServer()
        {
            _server?.Stop();
            _server = null;
        }
    }
}
