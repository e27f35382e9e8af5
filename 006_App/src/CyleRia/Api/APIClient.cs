using System;
using System.Net;
using Utilizr;
using Utilizr.Async;
using Utilizr.Rest;

namespace CyleRia.Api
{
    public class APIClient : RestClient
    {
        private readonly Version _appVersion;
        private readonly bool _authenticated;

        public event EventHandler<AuthenticationErrorEventArgs> AuthenticationError;

        public APIClient(string serviceUrl, Version appVersion, bool authenticated)
            : base(new JsonRestSerializer())
        {
            ServiceUrl = serviceUrl;
            _appVersion = appVersion;
            _authenticated = authenticated;
        }

        public ApiResponse<T> ExecuteRequest<T>(ApiRequest<T> request)
        {
            try
            {
                var response = base.ExecuteRequest(request);
                // OnResult runs only when the base call returned a response. A null response is
                // passed back as is.
                if (response != null)
                    request.OnResult(response.Result);
                return response;
            }
            catch (RestException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized || ex.StatusCode == HttpStatusCode.Forbidden)
            {
                // Raised before the rethrow, so listeners run first and the caller still gets the
                // exception.
                AuthenticationError?.Invoke(this, new AuthenticationErrorEventArgs((int)ex.StatusCode, ex.Response));
                throw;
            }
        }

        public IAsyncResult BeginExecuteRequest<T>(ApiRequest<T> request, AsyncCallback callback = null)
        {
            return AsyncHelper.BeginExecute(() => ExecuteRequest(request), callback);
        }

        protected override void PrepareRequest(HttpWebRequest request)
        {
            // Version 1.2.3 gives "app/1.2.3".
            request.UserAgent = "app/" + _appVersion;
            string token = Loadable<ApiCredentials>.Instance.ApiToken;
            // The token is read on every request, so after logout clears it, no Authorization
            // header is sent. Clients not built as authenticated never send one.
            if (_authenticated && !string.IsNullOrEmpty(token))
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
        }
    }
}
