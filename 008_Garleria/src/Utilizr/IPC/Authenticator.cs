using System.Collections.Generic;
using UiPath.CoreIpc;
using Utilizr.Logging;

namespace Utilizr.IPC
{
    /// <summary>
    /// Checks a service's callers: a client's connection is authenticated once it has given the
    /// service's key, until it closes. The service's own calls (a Message naming no connection)
    /// always pass; with enforceCaller off, every call passes.
    /// </summary>
    public class Authenticator<T>
    {
        private readonly string _key;
        private readonly string _logCat;
        private readonly bool _enforceCaller;
        private readonly HashSet<string> _authenticated = new HashSet<string>();

        public Authenticator(string key, string logCat, bool enforceCaller)
        {
            _key = key;
            _logCat = logCat;
            _enforceCaller = enforceCaller;
        }

        public AuthResult Authenticate(string token, Message message)
        {
            if (token != _key)
            {
                Log.Warning(_logCat, "Authentication refused for {0}", message?.Path);
                return AuthResult.Failure;
            }

            var connection = IpcConnection.Find(message);
            if (connection != null)
            {
                lock (_authenticated)
                    _authenticated.Add(connection.Key);
                connection.Closed += (s, e) =>
                {
                    lock (_authenticated)
                        _authenticated.Remove(connection.Key);
                };
            }
            return AuthResult.Success;
        }

        public bool IsAuthenticated(Message message)
        {
            if (!_enforceCaller || message?.ClientKey == null)
                return true;

            lock (_authenticated)
                return _authenticated.Contains(message.ClientKey);
        }
    }
}
