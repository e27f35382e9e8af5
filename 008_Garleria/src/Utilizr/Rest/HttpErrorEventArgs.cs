using System;
using System.Net;

namespace Utilizr.Rest
{
    /// <summary>
    /// Carries the error body as read, before RestClient throws RestException.
    /// </summary>
    public class HttpErrorEventArgs : EventArgs
    {
        public HttpStatusCode StatusCode { get; }

        public string Response { get; }

        public string RequestEndpoint { get; }

        public HttpErrorEventArgs(HttpStatusCode statusCode, string response, string requestEndpoint)
        {
            StatusCode = statusCode;
            Response = response;
            RequestEndpoint = requestEndpoint;
        }
    }
}
