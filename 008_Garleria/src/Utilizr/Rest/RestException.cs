using System;
using System.Net;

namespace Utilizr.Rest
{
    /// <summary>
    /// A call that the service answered with an error status.
    /// </summary>
    public class RestException : Exception
    {
        public HttpStatusCode StatusCode { get; }

        public string Response { get; }

        public RestException(HttpStatusCode statusCode, string response, Exception innerException)
            : base($"HTTP {(int)statusCode}: {response}", innerException)
        {
            StatusCode = statusCode;
            Response = response;
        }
    }
}
