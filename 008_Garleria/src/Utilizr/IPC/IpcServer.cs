using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using Utilizr.Info;
using Utilizr.Logging;

namespace Utilizr.IPC
{
    internal class IpcServer
    {
        private readonly object _service;
        private readonly Type _contract;
        private readonly List<IpcConnection> _connections = new List<IpcConnection>();
        private NamedPipeServerStream _listening;
        private IAsyncResult _accepting;
        private bool _stopped;

        public string Address { get; }

        public IpcServer(string address, object service, Type contract)
        {
            Address = address;
            _service = service;
            _contract = contract;
        }

        public void Start()
        {
            Log.Info(IpcConnection.LogCat, "Serving {0} at {1} on pipe {2}", _contract.Name, Address, IpcConnection.PipeName(_contract));
            Listen();
        }

        private void Listen()
        {
            lock (_connections)
            {
                if (_stopped)
                    return;

                var pipe = _listening = NewPipe();
                var accepting = pipe.BeginWaitForConnection(ar =>
                {
                    try
                    {
                        pipe.EndWaitForConnection(ar);
                    }
                    catch (Exception ex)
                    {
                        if (!_stopped)
                            Log.Exception(IpcConnection.LogCat, ex, Address);
                        pipe.Dispose();
                        return;
                    }

                    lock (_connections)
                    {
                        if (_stopped)
                        {
                            pipe.Dispose();
                            return;
                        }
                        var connection = IpcConnection.Serve(pipe, _service, _contract);
                        _connections.Add(connection);
                        connection.Closed += (s, e) => { lock (_connections) _connections.Remove(connection); };
                    }
                    Listen();
                }, null);
                if (!accepting.CompletedSynchronously)
                    _accepting = accepting;
            }
        }

        private NamedPipeServerStream NewPipe()
        {
            string name = IpcConnection.PipeName(_contract);
            if (!Platform.IsWindows)
                return new NamedPipeServerStream(name, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

            var security = new PipeSecurity();
            security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow));
            security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), PipeAccessRights.FullControl, AccessControlType.Allow));
            return new NamedPipeServerStream(name, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, 0, security);
        }

        public void Stop()
        {
            IpcConnection[] connections;
            lock (_connections)
            {
                _stopped = true;
                _listening?.Dispose();
                connections = _connections.ToArray();
            }
            foreach (var connection in connections)
                connection.Dispose();
            _accepting?.AsyncWaitHandle.WaitOne();
            Log.Info(IpcConnection.LogCat, "Stopped serving {0} at {1}", _contract.Name, Address);
        }
    }
}
