using System;
using System.Collections.Generic;
using Engine.Win.ipc.Antivirus;
using Engine.Win.ipc.Applications;
using Engine.Win.ipc.JunkShredder;
using Engine.Win.ipc.StartupPrograms;
using Engine.Win.ipc.UrlBlock;
using Engine.Win.ipc.VPN;
using Engine.Win.ipc.SSApp;
using UiPath.CoreIpc;
using Utilizr.Async;
using Utilizr.IPC;
using Utilizr.Logging;

namespace Engine.Win.ipc
{
    /// <summary>
    /// Keeps one connection per service interface. Each connection is opened on first use, reused
    /// while it stays open and reopened by the next call after it closes.
    /// </summary>
    public static class IpcClients
    {
        public const string LogCat = "IpcClients";
        /// <summary>
        /// The timeout applies to each connect. The attempt count limits retries only for
        /// connections the server closes during the handshake.
        /// </summary>
        private const int CONNECT_TIMEOUT_MS = 5000;
        private const int CONNECT_ATTEMPTS = 3;

        private class Endpoint
        {
            public string Key;
            public object Receiver;
            public Type Callbacks;
            public IpcConnection Connection;
            public object Proxy;
        }

        /// <summary>
        /// Filled only by the static constructor and read-only afterwards, so lookups need no lock.
        /// </summary>
        private static readonly Dictionary<Type, Endpoint> _endpoints = new Dictionary<Type, Endpoint>();

        static IpcClients()
        {
            Add<IStartupProgramService, IStartupProgramServiceCallbacks>(ho.td.Ge(), StartupProgramsServiceCallbacks.Instance);
            Add<IApplicationsService, IApplicationsServiceCallbacks>(ho.td.Gn(), ApplicationsServiceCallbacks.Instance);
            Add<IJunkShredderService, IJunkShredderServiceCallbacks>(ho.td.Gm(), JunkShredderServiceCallbacks.Instance);
            Add<IAntivirusService, IAntivirusServiceCallbacks>(AntivirusService.KEY, AntivirusServiceCallbacks.Instance);
            Add<IUrlBlockerService, IUrlBlockerServiceCallbacks>(UrlBlockerService.KEY, UrlBlockerServiceCallbacks.Instance);
            Add<IVpnService, IVpnServiceCallbacks>(VpnService.KEY, VpnServiceCallbacks.Instance);
            Add<ISSAppService, ISSAppServiceCallbacks>(ho.td.Gg(), SSAppServiceCallbacks.Instance);
        }

        private static void Add<TService, TCallbacks>(string key, TCallbacks receiver)
        {
            // Assigning through the indexer means a second Add for the same service replaces the
            // first.
            _endpoints[typeof(TService)] = new Endpoint { Key = key, Receiver = receiver, Callbacks = typeof(TCallbacks) };
        }

        /// <summary>
        /// When throwOnError is false, a failure is logged under the service name and swallowed.
        /// Otherwise the exception escapes the action.
        /// </summary>
        public static IAsyncResult Invoke<T>(Action<T> action, AsyncCallback callback = null, bool throwOnError = true, bool wait = false)
            where T : class
        {
            return AsyncHelper.BeginExecute(() =>
            {
                try
                {
                    action(Connect<T>());
                }
                catch (Exception ex) when (!throwOnError)
                {
                    Log.Exception(LogCat, ex, typeof(T).Name);
                }
            }, callback, wait);
        }

        public static void EndInvoke(IAsyncResult ar)
        {
            AsyncHelper.EndExecute(ar);
        }

        public static void StopStartupProgramsScan()
        {
            // Passes false, so a failed abort is logged rather than thrown.
            Invoke<IStartupProgramService>(s => s.Wrapper().AbortScan(), null, false);
        }

        private static T Connect<T>() where T : class
        {
            // Only service types registered in the static constructor can be connected.
            if (!_endpoints.TryGetValue(typeof(T), out var endpoint))
                throw new IPCException("No endpoint is known for " + typeof(T).Name);

            try
            {
                return ConnectLocked<T>(endpoint);
            }
            catch
            {
                // A service that cannot be reached is reported to the app as a disconnection.
                (endpoint.Receiver as ICallbackContext)?.RaiseDisconnectEvent();
                throw;
            }
        }

        private static T ConnectLocked<T>(Endpoint endpoint) where T : class
        {
            // Locking the endpoint serialises connects per service, so concurrent callers share
            // one connection instead of each opening their own.
            lock (endpoint)
            {
                // The loop runs until the endpoint holds an open connection. With CONNECT_ATTEMPTS
                // at 3, a third handshake that the server closes falls through to the general
                // catch and throws.
                for (int attempt = 1; endpoint.Connection == null || endpoint.Connection.IsClosed; attempt++)
                {
                    var connection = IpcConnection.Connect(typeof(T), endpoint.Receiver, endpoint.Callbacks, CONNECT_TIMEOUT_MS);
                    var proxy = connection.CreateProxy<T>();
                    try
                    {
                        // Callbacks are registered only after authentication succeeds. A refusal
                        // on a connection that is still open goes to the general catch, which
                        // disposes the connection and rethrows.
                        if (((IAuthenticatedService)proxy).Authenticate(endpoint.Key, new Message()).Result != AuthResult.Success)
                            throw new IPCException(typeof(T).Name + " refused the authentication");
                        ((IDuplexService)proxy).RegisterForCallbacks(new Message()).Wait();
                    }
                    catch when (connection.IsClosed && attempt < CONNECT_ATTEMPTS)
                    {
                        // A server that has just been replaced can still take a connection and close it.
                        continue;
                    }
                    catch
                    {
                        // The connection was never stored on the endpoint, so disposing it here is
                        // the only cleanup it gets.
                        connection.Dispose();
                        throw;
                    }
                    // Subscribed only after a successful handshake, so connections dropped while
                    // retrying do not raise Disconnected.
                    connection.Closed += (s, e) => (endpoint.Receiver as ICallbackContext)?.RaiseDisconnectEvent();
                    // Stored last, so the loop condition sees an open connection and exits.
                    endpoint.Connection = connection;
                    endpoint.Proxy = proxy;
                }
                // The cast holds because each endpoint is keyed by the typeof(T) its proxy was
                // created for.
                return (T)endpoint.Proxy;
            }
        }
    }
}
