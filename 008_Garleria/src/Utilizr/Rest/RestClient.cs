using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using Utilizr.Logging;

namespace Utilizr.Rest
{
    public class RestClient
    {
        private const string LOG_CAT = "rest-client";

        private readonly IRestSerializer _serializer;

        public event EventHandler<HttpErrorEventArgs> AnyHttpError;

        public event EventHandler<SlowRequestEventArgs> AnySlowRequest;

        public string ServiceUrl { get; set; }

        /// <summary>
        /// In milliseconds: a request taking over 4000 ms raises AnySlowRequest.
        /// </summary>
        const long SlowRequestThreshold = 4000;

        public RestClient(IRestSerializer serializer)
        {
            _serializer = serializer;
        }

        public TResponse ExecuteRequest<TResponse>(AbstractRequest<TResponse> request)
        {
            string url = ServiceUrl.TrimEnd('/') + "/" + request.Endpoint.TrimStart('/');
            var webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.Method = request.Method.ToString();
            webRequest.Timeout = request.Timeout;
            webRequest.Accept = _serializer.ContentType;
            // Subclasses add headers or credentials here, after the defaults are set.
            PrepareRequest(webRequest);

            if (request.Logged)
                Log.Info(LOG_CAT, "{0} {1}", webRequest.Method, url);

            var watch = Stopwatch.StartNew();
            try
            {
                // Only POST and PUT send a body, and that body is the serialized request object.
                if (request.Method == RequestMethod.POST || request.Method == RequestMethod.PUT)
                {
                    byte[] body = Encoding.UTF8.GetBytes(_serializer.Serialize(request));
                    webRequest.ContentType = _serializer.ContentType;
                    webRequest.ContentLength = body.Length;
                    using (var stream = webRequest.GetRequestStream())
                        stream.Write(body, 0, body.Length);
                }

                string source;
                using (var response = webRequest.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    source = reader.ReadToEnd();

                // An empty or whitespace body never reaches the deserializer; the request supplies
                // the value instead.
                return string.IsNullOrWhiteSpace(source) ? request.EmptyResponse() : _serializer.Deserialize<TResponse>(source);
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse errorResponse)
            {
                // Only failures that carry an HTTP response get here. Timeouts and connection
                // errors still throw as WebException.
                string body;
                using (errorResponse)
                using (var reader = new StreamReader(errorResponse.GetResponseStream(), Encoding.UTF8))
                    body = reader.ReadToEnd();

                // Subscribers are notified before the exception is thrown.
                OnHttpError(errorResponse.StatusCode, body, request.Endpoint);
                throw new RestException(errorResponse.StatusCode, body, ex);
            }
            finally
            {
                // Runs on success and on failure, so slow failing requests are reported too.
                if (watch.ElapsedMilliseconds > SlowRequestThreshold)
                    AnySlowRequest?.Invoke(this, new SlowRequestEventArgs(request.Endpoint, watch.ElapsedMilliseconds));
            }
        }

        protected virtual void PrepareRequest(HttpWebRequest request)
        {
        }

        protected virtual void OnHttpError(HttpStatusCode statusCode, string response, string requestEndpoint)
        {
            AnyHttpError?.Invoke(this, new HttpErrorEventArgs(statusCode, response, requestEndpoint));
        }
    }
}
