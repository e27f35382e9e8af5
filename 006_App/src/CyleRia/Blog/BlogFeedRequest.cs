using System.Collections.Generic;
using Utilizr.Rest;

namespace CyleRia.Blog
{
    /// <summary>
    /// Asks the blog for its news feed; an empty answer is an empty feed.
    /// </summary>
    public class BlogFeedRequest : AbstractRequest<List<BlogFeedItem>>
    {
        public override string Endpoint => "feed";

        protected override List<BlogFeedItem> EmptyResponseHandler()
        {
            return new List<BlogFeedItem>();
        }
    }
}
