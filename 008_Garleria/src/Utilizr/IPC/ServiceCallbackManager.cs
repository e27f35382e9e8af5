using System;
using System.Collections.Generic;
using System.Linq;
using UiPath.CoreIpc;
using Utilizr.Logging;

namespace Utilizr.IPC
{
    /// <summary>
    /// The clients subscribed to a service's callbacks, in the order they subscribed. A client's
    /// subscription ends when its connection closes.
    /// </summary>
    public class ServiceCallbackManager<T> where T : class
    {
        private readonly List<KeyValuePair<IpcConnection, T>> _subscribers = new List<KeyValuePair<IpcConnection, T>>();

        public IEnumerable<T> Invokers
        {
            get
            {
                lock (_subscribers)
                    return _subscribers.Select(s => s.Value).ToList();
            }
        }

        public void AddSubscriber(Message message)
        {
            var connection = IpcConnection.Find(message);
            if (connection == null)
                return;

            lock (_subscribers)
            {
                if (_subscribers.Any(s => s.Key == connection))
                    return;
                _subscribers.Add(new KeyValuePair<IpcConnection, T>(connection, connection.CreateProxy<T>()));
            }
            connection.Closed += (s, e) =>
            {
                lock (_subscribers)
                    _subscribers.RemoveAll(p => p.Key == connection);
            };
            if (connection.IsClosed)
            {
                lock (_subscribers)
                    _subscribers.RemoveAll(p => p.Key == connection);
            }
        }

        /// <summary>
        /// Calls every subscriber in turn; one that fails is logged and does not stop the others.
        /// </summary>
        public void InvokeAll(Action<T> action)
        {
            foreach (var invoker in Invokers)
            {
                try
                {
                    action(invoker);
                }
                catch (Exception ex)
                {
                    Log.Exception(IpcConnection.LogCat, ex, typeof(T).Name);
                }
            }
        }
    }
}
