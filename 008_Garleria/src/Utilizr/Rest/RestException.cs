using System;
using System.Net;

namespace Utilizr.Rest
{
    public class RestException : Exception
    {
        public HttpStatusCode StatusCode { get; }

        public string Response { get; }

        /// <summary>
        /// The message embeds the numeric status and the body, e.g. "HTTP 404: not found".
        /// </summary>
        public RestException(HttpStatusCode statusCode, string response, Exception innerException)
            : base($"HTTP {(int)statusCode}: {response}", innerException)
        {
            StatusCode = statusCode;
            Response = response;
        }
    }
}
