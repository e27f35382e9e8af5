using Newtonsoft.Json;

namespace Utilizr.Rest
{
    /// <summary>
    /// One call of a REST service. The request object itself is the body of a POST or PUT, so
    /// its own serialized properties are what is sent; TResponse is what the answer is read into.
    /// </summary>
    public abstract class AbstractRequest<TResponse>
    {
        /// <summary>
        /// Path of the call below the client's ServiceUrl.
        /// </summary>
        [JsonIgnore]
        public abstract string Endpoint { get; }

        [JsonIgnore]
        public virtual RequestMethod Method => RequestMethod.GET;

        /// <summary>
        /// In milliseconds.
        /// </summary>
        protected virtual int RequestTimeout => 30000;

        protected virtual bool LogRequests => true;

        /// <summary>
        /// What an answer with an empty body gives.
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
