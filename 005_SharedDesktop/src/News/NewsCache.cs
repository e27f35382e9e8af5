/*
 * Persisted store of blog feed items plus the timestamps that pace news alerts, loaded from and
 * saved to a JSON file in the app data directory through the Loadable base. Reads and writes of
 * the article array lock on the instance. Each read returns a new list sorted newest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using CyleRia.Blog;
using System.IO;
using Utilizr.Conversion;
using Utilizr.Info;
using Utilizr;

namespace SharedDesktop.News
{
	public class NewsCache : Loadable<NewsCache>
	{
		[JsonProperty("newsArticles")]
		private BlogFeedItem[] _newsArticles;

		[JsonProperty("lastArticleShown")]
		public int LastArticleShown { get; set; }

		[JsonProperty("lastAlertShownTimestamp")]
		public int LastAlertShownTimestamp { get; set; } = DateTime.UtcNow.ToUnixTimestamp(DateTimeKind.Utc);

		[JsonProperty("lastNewsFetchTimestamp")]
		public int LastNewsFetchTimestamp { get; set; }

		public List<BlogFeedItem> GetNewsItems()
		{
			lock(this)
			{
				// A null array, meaning nothing has been stored yet, yields an empty list.
				return (_newsArticles ?? new BlogFeedItem[0])
						.OrderByDescending(i => i.CreatedTimestamp)
						.ToList();
			}
		}

		public void SetNewsItems(IEnumerable<BlogFeedItem> newsItems)
		{
			lock(this) 
			{ 
				_newsArticles = newsItems.ToArray(); 
			}
		}

		/// <summary>
		/// Both custom steps pass the JSON text through unchanged.
		/// </summary>
		protected override string CustomDeserializeStep(string source)
		{
			return source;
		}

		protected override string CustomSerializeStep(string source)
		{
			return source;
		}

		protected override string getLoadPath()
		{
			return Path.Combine(AppInfo.DataDirectory, "selmenex-news.json");
		}
	}
}
