using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace Stubs.Http
{
    /// <summary>
    /// A small HTTP server on 127.0.0.1 for the stand-ins of the maker's servers: it answers the
    /// requests under one path prefix on its own thread until it is disposed.
    /// </summary>
    public abstract class LocalHttpServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Thread _thread;

        public string BaseUrl { get; }

        public List<string> Requests { get; } = new List<string>();

        protected LocalHttpServer(int port, string pathPrefix)
        {
            BaseUrl = $"http://127.0.0.1:{port}/{pathPrefix.Trim('/')}";
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = GetType().Name };
            _thread.Start();
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        protected abstract void Handle(HttpListenerContext context, string path);

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
                string prefix = new Uri(BaseUrl).AbsolutePath;
                path = path.Length > prefix.Length ? path.Substring(prefix.Length).TrimStart('/') : string.Empty;
                lock (Requests)
                    Requests.Add(context.Request.HttpMethod + " /" + path);

                try
                {
                    Handle(context, path);
                }
                catch (Exception ex)
                {
                    try { WriteJson(context, 500, new { message = ex.Message }); } catch { }
                }
                finally
                {
                    try { context.Response.Close(); } catch { }
                }
            }
        }

        protected static void WriteJson(HttpListenerContext context, int status, object value)
        {
            WriteBytes(context, status, "application/json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)));
        }

        protected static void WriteBytes(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            if (context.Request.HttpMethod != "HEAD")
                context.Response.OutputStream.Write(body, 0, body.Length);
        }

        protected static string FileBelow(string root, string path)
        {
            string full = Path.GetFullPath(Path.Combine(root, path));
            string rootFull = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return full.StartsWith(rootFull, StringComparison.Ordinal) && File.Exists(full) ? full : null;
        }

        public void Dispose()
        {
            try { _listener.Stop(); } catch { }
            try { _listener.Close(); } catch { }
            _thread.Join(5000);
        }
    }
}
