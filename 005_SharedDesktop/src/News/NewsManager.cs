using System;
using System.Linq;
using CyleRia.Blog;
using System.Runtime.CompilerServices;
using System.Threading;
using Utilizr.Async;
using Utilizr.Conversion;
using Utilizr.Logging;

namespace SharedDesktop.News
{
	/// <summary>
	/// Decides when news alerts appear. It checks every hour, only when logged in with an English
	/// UI language, at most once per interval (48 h by default), showing one unseen article at a
	/// time, oldest first.
	/// </summary>
	public class NewsManager
	{
		/// <summary>
		/// The time at which news can be periodically shown again after it has been shown
		/// </summary>
		private const int NEWS_INTERVAL_SECONDS = 48 * 60 * 60; // 48h

		private const int NEWS_FETCH_INTERVAL_SECONDS = 2 * 60 * 60; //2h

		public event EventHandler<NewsEvent> ShowNewsAlert;

		private BlogApiClient _blogApiClient;

		private Timer _updateTimer;

		private int _newsInterval;

		private AppState _appState;

		/// <summary>
		/// minAlertInterval is in seconds.
		/// </summary>
		public NewsManager(AppState appState, int minAlertInterval = NEWS_INTERVAL_SECONDS)
		{
			_appState = appState;
			this._newsInterval = minAlertInterval;

			_blogApiClient = new BlogApiClient(Branding.Desktop.Config.Instance.BlogUrl);
		}

		public void ListenForNewsEvents()
		{
			// Created only once, so further calls do nothing. The first tick runs immediately (due
			// time 0), then every 3600000 ms, which is one hour.
			if(_updateTimer == null)
				_updateTimer = new Timer(TryUpdateTimerAction, null, 0, 3600000); // Every hour
		}

		/// <summary>
		/// Catches everything, so an exception never escapes from the timer callback.
		/// </summary>
		private void TryUpdateTimerAction(object o)
		{
			try
			{
				this.UpdateTimerAction();
			}
			catch(Exception e)
			{
				Log.Exception("News Manager", e, "Notification Manager");
			}
		}

		private void UpdateTimerAction(bool forceNextToShow = false)
		{
			if(!forceNextToShow && !_appState.IsLoggedIn)
				return;

			if(!forceNextToShow)
			{
				// When the language is null the comparison is not false, so the check passes. Only
				// a known non-English language stops here.
				if(GetText.L.CurrentLanguage?.StartsWith("en", StringComparison.OrdinalIgnoreCase) == false)
					return;
			}

			int currentUnixTimestamp = DateTime.UtcNow.ToUnixTimestamp(DateTimeKind.Utc);

			// We don't want to hit the API every time the NotificationManager checks to see if it should show news
			//  so only get news if the last time we got news was greater than 2 hours ago
			if(forceNextToShow || currentUnixTimestamp - NewsCache.Instance.LastNewsFetchTimestamp >= NEWS_FETCH_INTERVAL_SECONDS)
				this.FetchNews();

			//If the last time the NotificationManager showed news to the user was less than the min allowable time interval,
			// don't check to see if it's time to show news again
			//  Also ensure that we always UPDATE the news cache regardless of the time interval in the status limit check 

			if((currentUnixTimestamp - NewsCache.Instance.LastAlertShownTimestamp < _newsInterval) && !forceNextToShow)
				return;

			// Picks the oldest article newer than the last one shown: with last shown 100 and
			// articles at 90, 120 and 150, it picks 120. The timestamp is the only "seen" marker,
			// so of two articles with the same CreatedTimestamp only one is ever shown.
			var item = NewsCache.Instance.GetNewsItems()?
							.OrderBy(i => i.CreatedTimestamp)
							.Where(i => i.CreatedTimestamp > NewsCache.Instance.LastArticleShown)?
							.FirstOrDefault();

			if(item == null)
				return;

			this.OnShowNewsAlert(item, forceNextToShow);
		}

		/// <summary>
		/// Replaces the cached articles with the blog's feed. A failed fetch is logged and leaves
		/// the cache and its fetch time as they were, so the next tick tries again.
		/// </summary>
		private void FetchNews()
		{
			try
			{
				var items = _blogApiClient.GetFeed();
				NewsCache.Instance.SetNewsItems(items);
				NewsCache.Instance.LastNewsFetchTimestamp = DateTime.UtcNow.ToUnixTimestamp(DateTimeKind.Utc);
				NewsCache.SaveInstance();
			}
			catch(Exception e)
			{
				Log.Exception("News Manager", e, "Fetching news");
			}
		}

		protected virtual void OnShowNewsAlert(BlogFeedItem item, bool force = false)
		{
			try
			{
				var args = new NewsEvent(item)
				{
					ForceShow = force
				};

				this.ShowNewsAlert?.Invoke(this, args);

				// State only advances when a handler sets ShownToUser. Otherwise the same article
				// is offered again on the next tick.
				if(args.ShownToUser)
				{
					NewsCache.Instance.LastArticleShown = item.CreatedTimestamp;
					NewsCache.Instance.LastAlertShownTimestamp = DateTime.UtcNow.ToUnixTimestamp(DateTimeKind.Utc);
					NewsCache.SaveInstance();
				}
			}
			catch(Exception e)
			{
				Log.Exception("News Manager", e, "Notification Manager");
			}
		}

		/// <summary>
		/// Runs off the caller's thread and skips the login, language, fetch-interval and
		/// alert-interval checks.
		/// </summary>
		public void ForceShowNextAlert()
		{
			AsyncHelper.BeginExecute(() =>
			{
				this.UpdateTimerAction(true);
			});
		}
	}

	/// <summary>
	/// Payload for ShowNewsAlert. Handlers report back through ShownToUser.
	/// </summary>
	public class NewsEvent : EventArgs
	{
		public BlogFeedItem NewsItem { get; set; }

		/// <summary>
		/// Controls whether or not the notification has been shown to the user
		/// If the app shows the notification it should set this value to true
		/// </summary>
		public bool ShownToUser { get; set; }

		/// <summary>
		/// Force is an advisory flag. Not using it won't break anything.
		///
		/// You can also use it however you like, it simply means this news is to be shown whether or not
		/// the minimum alert interval has elapsed since the last alert.
		/// </summary>
		public bool ForceShow { get; set; }

		internal NewsEvent(BlogFeedItem item)
		{
			this.NewsItem = item;
		}
	}
}
