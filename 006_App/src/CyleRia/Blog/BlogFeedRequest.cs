using System.Collections.Generic;
using Utilizr.Rest;

namespace CyleRia.Blog
{
    public class BlogFeedRequest : AbstractRequest<List<BlogFeedItem>>
    {
        public override string Endpoint => "feed";

        /// <summary>
        /// An empty reply body counts as an empty feed, not null.
        /// </summary>
        protected override List<BlogFeedItem> EmptyResponseHandler()
        {
            return new List<BlogFeedItem>();
        }
    }
}
