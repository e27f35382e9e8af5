using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UiPath.CoreIpc;
using Utilizr.Logging;

namespace Utilizr.IPC
{
    /// <summary>
    /// One end of a connection over a named pipe; the pipe is named after the contract interface
    /// that the serving end implements. Calls go both ways as lines of JSON: a request names a
    /// method of the contract the other end serves and carries the arguments, the reply carries
    /// the result or the error. Arguments of type Message are not sent: the end that runs the call
    /// passes a Message naming this connection instead.
    /// </summary>
    public class IpcConnection : IDisposable
    {
        public const string LogCat = "IPC";

        private static readonly ConcurrentDictionary<string, IpcConnection> _served = new ConcurrentDictionary<string, IpcConnection>();
        private static readonly JsonSerializer _serializer = new JsonSerializer();

        private readonly PipeStream _pipe;
        private readonly StreamWriter _writer;
        private readonly object _target;
        private readonly Type _targetContract;
        private readonly ConcurrentDictionary<long, TaskCompletionSource<JToken>> _pending = new ConcurrentDictionary<long, TaskCompletionSource<JToken>>();
        private long _lastId;
        private string _peerPath;
        private int _closed;

        public string Key { get; } = Guid.NewGuid().ToString("N");

        public bool IsClosed => _closed != 0;

        public event EventHandler Closed;

        internal IpcConnection(PipeStream pipe, object target, Type targetContract)
        {
            _pipe = pipe;
            _writer = new StreamWriter(pipe) { AutoFlush = true };
            _target = target;
            _targetContract = targetContract;
        }

        public static string PipeName(Type contract) => contract.FullName;

        /// <summary>
        /// Connects to the endpoint serving the contract; the callbacks it sends run on
        /// callbackTarget, through the methods of callbackContract.
        /// </summary>
        public static IpcConnection Connect(Type contract, object callbackTarget, Type callbackContract, int timeoutMs)
        {
            var pipe = new NamedPipeClientStream(".", PipeName(contract), PipeDirection.InOut, PipeOptions.Asynchronous);
            try
            {
                pipe.Connect(timeoutMs);
            }
            catch
            {
                pipe.Dispose();
                throw;
            }

            var connection = new IpcConnection(pipe, callbackTarget, callbackContract);
            connection.Send(new JObject { ["Path"] = Assembly.GetEntryAssembly()?.Location });
            connection.Start();
            return connection;
        }

        /// <summary>
        /// The serving end's connection named by a Message's ClientKey, or null for a Message that
        /// names none (the service's own call) or a closed connection.
        /// </summary>
        internal static IpcConnection Find(Message message)
        {
            IpcConnection connection = null;
            if (message?.ClientKey != null)
                _served.TryGetValue(message.ClientKey, out connection);
            return connection;
        }

        internal static IpcConnection Serve(PipeStream pipe, object service, Type contract)
        {
            var connection = new IpcConnection(pipe, service, contract);
            _served[connection.Key] = connection;
            connection.Start();
            return connection;
        }

        /// <summary>
        /// An object of the contract whose calls run at the other end.
        /// </summary>
        public T CreateProxy<T>() where T : class
        {
            return (T)new CallProxy(typeof(T), this).GetTransparentProxy();
        }

        private void Start()
        {
            new Thread(Read) { IsBackground = true, Name = LogCat + " " + _targetContract?.Name }.Start();
        }

        private void Read()
        {
            try
            {
                var reader = new StreamReader(_pipe);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var frame = JObject.Parse(line);
                    if (frame["Reply"] != null)
                    {
                        if (_pending.TryRemove((long)frame["Reply"], out var reply))
                        {
                            if (frame["Error"] != null)
                                reply.TrySetException(new IPCException((string)frame["Error"]));
                            else
                                reply.TrySetResult(frame["Result"]);
                        }
                    }
                    else if (frame["Method"] != null)
                    {
                        Task.Factory.StartNew(() => Run(frame), CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                    }
                    else
                    {
                        _peerPath = (string)frame["Path"];
                    }
                }
            }
            catch (Exception ex)
            {
                if (!IsClosed)
                    Log.Exception(LogCat, ex);
            }
            Dispose();
        }

        private void Run(JObject frame)
        {
            var reply = new JObject { ["Reply"] = frame["Id"] };
            string name = (string)frame["Method"];
            var args = (JArray)frame["Args"];
            try
            {
                var method = new[] { _targetContract }.Concat(_targetContract.GetInterfaces())
                    .SelectMany(i => i.GetMethods())
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Count);
                if (method == null)
                    throw new IPCException($"{_targetContract.Name} has no method {name} taking {args.Count} arguments");

                var parameters = method.GetParameters();
                var values = new object[parameters.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = parameters[i].ParameterType == typeof(Message)
                        ? new Message { ClientKey = Key, Path = _peerPath }
                        : args[i].ToObject(parameters[i].ParameterType, _serializer);
                }

                object result;
                try
                {
                    result = method.Invoke(_target, values);
                }
                catch (TargetInvocationException ex)
                {
                    throw ex.InnerException;
                }
                if (result is Task task)
                {
                    task.GetAwaiter().GetResult();
                    result = method.ReturnType.IsGenericType ? method.ReturnType.GetProperty(nameof(Task<object>.Result)).GetValue(task) : null;
                }
                reply["Result"] = result == null ? JValue.CreateNull() : JToken.FromObject(result, _serializer);
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, name);
                reply["Error"] = ex.GetType().Name + ": " + ex.Message;
            }

            try
            {
                Send(reply);
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, name);
                Dispose();
            }
        }

        private Task<JToken> Call(MethodInfo method, object[] args)
        {
            long id = Interlocked.Increment(ref _lastId);
            var reply = new TaskCompletionSource<JToken>(TaskCreationOptions.RunContinuationsAsynchronously);
            _pending[id] = reply;

            var parameters = method.GetParameters();
            var values = new JArray();
            for (int i = 0; i < args.Length; i++)
            {
                values.Add(args[i] == null || parameters[i].ParameterType == typeof(Message)
                    ? JValue.CreateNull()
                    : JToken.FromObject(args[i], _serializer));
            }

            try
            {
                if (IsClosed)
                    throw new IPCException("The connection is closed");
                Send(new JObject { ["Id"] = id, ["Method"] = method.Name, ["Args"] = values });
            }
            catch (Exception ex)
            {
                _pending.TryRemove(id, out _);
                reply.TrySetException(ex is IPCException ? ex : new IPCException(ex.Message));
                Dispose();
            }
            return reply.Task;
        }

        private void Send(JObject frame)
        {
            string line = frame.ToString(Formatting.None);
            lock (_writer)
                _writer.WriteLine(line);
        }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _closed, 1) != 0)
                return;

            _served.TryRemove(Key, out _);
            try
            {
                _pipe.Dispose();
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex);
            }

            foreach (var id in _pending.Keys)
            {
                if (_pending.TryRemove(id, out var reply))
                    reply.TrySetException(new IPCException("The connection closed before the reply"));
            }
            Closed?.Invoke(this, EventArgs.Empty);
        }

        private static async Task<T> Convert<T>(Task<JToken> reply)
        {
            return (await reply).ToObject<T>(_serializer);
        }

        private class CallProxy : RealProxy
        {
            private static readonly MethodInfo ConvertMethod = typeof(IpcConnection).GetMethod(nameof(Convert), BindingFlags.NonPublic | BindingFlags.Static);

            private readonly IpcConnection _connection;

            public CallProxy(Type contract, IpcConnection connection)
                : base(contract)
            {
                _connection = connection;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var method = (MethodInfo)call.MethodBase;
                object result;
                if (method.DeclaringType == typeof(object))
                {
                    result = method.Invoke(this, call.Args);
                }
                else
                {
                    var reply = _connection.Call(method, call.Args);
                    result = method.ReturnType.IsGenericType
                        ? ConvertMethod.MakeGenericMethod(method.ReturnType.GetGenericArguments()[0]).Invoke(null, new object[] { reply })
                        : reply;
                }
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
