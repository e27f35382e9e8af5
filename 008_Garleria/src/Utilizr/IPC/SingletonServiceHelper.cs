using System;

namespace Utilizr.IPC
{
    public static class SingletonServiceHelper<TService, TInterface, TCallbacks>
        where TService : class, TInterface
    {
        private static IpcServer _server;

        public static TService Instance { get; private set; }

        public static void StartServer(string address)
        {
            StopServer();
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
