/*
 * Describes the classification call: a POST to the service root whose JSON body holds the URL. The
 * reply has a data object whose category string classifies the site. An empty reply yields a
 * UrlResponse with null Data, which UrlBlocker treats as an uncategorized, allowed URL.
 */
using Utilizr.Rest;

namespace Engine.Win.UrlBlock.UrlApi.Requests
{
    public class UrlRequest : AbstractRequest<UrlResponse>
    {
        public override string Endpoint { get { return "/"; } }
        public override RequestMethod Method => RequestMethod.POST;

        protected override int RequestTimeout => 1000;
        protected override bool LogRequests => false;

        [Newtonsoft.Json.JsonProperty("url")]
        public string Url { get; set; }

        public UrlRequest(string url)
        {
            Url = url;
        }

        protected override UrlResponse EmptyResponseHandler()
        {
            return new UrlResponse();
        }
    }

    public class UrlResponse
    {
        [Newtonsoft.Json.JsonProperty("data")]
        public UrlClassification Data { get; set; }
    }

    public class UrlClassification
    {
        [Newtonsoft.Json.JsonProperty("category")]
        public string Category { get; set; }
    }
}
