/*
 * Marketing toast keyed "security-news-tray-notification" that wraps one blog feed item.
 */
using CyleRia.Blog;

namespace SharedDesktop.Notifications.EventArgs
{
	public class SecurityNewsNotificationEventArgs : AbstractToastNotificationEventArgs
	{
		public BlogFeedItem NewsItem { get; set; }

		public SecurityNewsNotificationEventArgs(BlogFeedItem item) 
			: base("security-news-tray-notification")
		{
			this.NotificationType = NotificationType.Marketing;

			// 60 s, longer than the base 20 s default.
			this.TimeoutMs = 60000;

			this.NewsItem = item;
		}
	}
}
