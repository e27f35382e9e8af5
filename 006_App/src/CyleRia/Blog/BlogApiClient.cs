using System.Collections.Generic;
using Utilizr.Rest;

namespace CyleRia.Blog
{
    /// <summary>
    /// Client of the news blog at blogUrl.
    /// </summary>
    public class BlogApiClient : RestClient
    {
        public BlogApiClient(string blogUrl)
            : base(new JsonRestSerializer())
        {
            ServiceUrl = blogUrl;
        }

        public List<BlogFeedItem> GetFeed()
        {
            return ExecuteRequest(new BlogFeedRequest()) ?? new List<BlogFeedItem>();
        }
    }
}
