using System;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using SharedDesktop;
using SharedDesktop.News;
using Utilizr.Conversion;
using Utilizr.Info;
using Xunit;

namespace Security.Tests.Shared
{
    public class NewsTests
    {
        public NewsTests() => TestEnvironment.Use();

        private static void Article(Local local, string name, string title, DateTime published)
        {
            string path = Path.Combine(local.Folder("blog"), name);
            File.WriteAllText(path, title + "\n<p>text</p>");
            // The write time becomes the article's publish time. The test checks lastArticleShown
            // against it.
            File.SetLastWriteTimeUtc(path, published);
        }

        private static NewsEvent NextAlert(NewsManager news, Action start, int waitSeconds = 20)
        {
            NewsEvent alert = null;
            using (var shown = new ManualResetEventSlim())
            {
                // ShownToUser is set so the manager records the article as shown.
                EventHandler<NewsEvent> handler = (s, e) => { e.ShownToUser = true; alert = e; shown.Set(); };
                news.ShowNewsAlert += handler;
                start();
                // The wait result is ignored, so a timeout returns null.
                shown.Wait(TimeSpan.FromSeconds(waitSeconds));
                news.ShowNewsAlert -= handler;
            }
            return alert;
        }

        private static JObject StoredCache()
        {
            try
            {
                return JObject.Parse(File.ReadAllText(Path.Combine(AppInfo.DataDirectory, "selmenex-news.json")));
            }
            catch (Exception)
            {
                // Not written yet, or being replaced.
                return null;
            }
        }

        [Fact]
        public void NewsIsFetchedCachedAndHandedOnOldestFirst()
        {
            using (var local = new Local())
            {
                DateTime now = DateTime.UtcNow;
                Article(local, "old.html", "Old threat", now.AddDays(-2));
                Article(local, "new.html", "New threat", now.AddDays(-1));
                Local.SignIn();
                var news = new NewsManager(new AppState(new Version(5, 15, 69), null), 0);

                var alert = NextAlert(news, news.ListenForNewsEvents);

                Assert.Equal("Old threat", alert.NewsItem.Title);
                // The cache is saved once the handler has returned.
                JObject cache = null;
                // The cache may be missing or half written at first. Polling for up to 5 s retries
                // until it parses and names the shown article.
                Assert.True(SpinWait.SpinUntil(() => (int?)(cache = StoredCache())?["lastArticleShown"] == alert.NewsItem.CreatedTimestamp, 5000));
                Assert.Equal(local.Blog.BaseUrl + "/articles/old.html", alert.NewsItem.Url);
                // The cache keeps articles newest first, even though alerts go out oldest first.
                Assert.Equal(new[] { "New threat", "Old threat" }, cache["newsArticles"].Select(a => (string)a["title"]));
                Assert.Equal(now.AddDays(-2).ToUnixTimestamp(), (int)cache["lastArticleShown"]);
                // Up to 5 s may pass between taking now and the fetch.
                Assert.True((int)cache["lastNewsFetchTimestamp"] >= now.ToUnixTimestamp() - 5);

                // The next article follows, from the cache even when the blog is gone.
                local.Blog.Dispose();
                Assert.Equal("New threat", NextAlert(news, news.ForceShowNextAlert).NewsItem.Title);
                Assert.Equal(2, NewsCache.Instance.GetNewsItems().Count);
            }
        }

        [Fact]
        public void NoNewsIsFetchedWhileSignedOutUnlessForced()
        {
            using (var local = new Local())
            {
                Article(local, "a.html", "A threat", DateTime.UtcNow.AddHours(-1));
                var news = new NewsManager(new AppState(new Version(5, 15, 69), null), 0);

                // Signed out, one second passes with no alert and no request reaches the blog.
                Assert.Null(NextAlert(news, news.ListenForNewsEvents, 1));
                Assert.Empty(local.Blog.Requests);

                Assert.Equal("A threat", NextAlert(news, news.ForceShowNextAlert).NewsItem.Title);
            }
        }
    }
}
