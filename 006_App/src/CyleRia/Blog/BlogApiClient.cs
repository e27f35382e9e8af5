using System.Collections.Generic;
using Utilizr.Rest;

namespace CyleRia.Blog
{
    public class BlogApiClient : RestClient
    {
        public BlogApiClient(string blogUrl)
            : base(new JsonRestSerializer())
        {
            ServiceUrl = blogUrl;
        }

        public List<BlogFeedItem> GetFeed()
        {
            // A null result becomes an empty list, so GetFeed never returns null.
            return ExecuteRequest(new BlogFeedRequest()) ?? new List<BlogFeedItem>();
        }
    }
}
