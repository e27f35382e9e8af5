using Newtonsoft.Json;

namespace Utilizr.Rest
{
    /// <summary>
    /// RestClient serializes the request object itself as the body, so JsonIgnore keeps these
    /// members out of it.
    /// </summary>
    public abstract class AbstractRequest<TResponse>
    {
        [JsonIgnore]
        public abstract string Endpoint { get; }

        [JsonIgnore]
        public virtual RequestMethod Method => RequestMethod.GET;

        /// <summary>
        /// In milliseconds, so 30000 is 30 seconds.
        /// </summary>
        protected virtual int RequestTimeout => 30000;

        protected virtual bool LogRequests => true;

        /// <summary>
        /// Called when the response body is empty or only whitespace.
        /// </summary>
        protected virtual TResponse EmptyResponseHandler()
        {
            return default(TResponse);
        }

        internal int Timeout => RequestTimeout;

        internal bool Logged => LogRequests;

        internal TResponse EmptyResponse() => EmptyResponseHandler();
    }
}
