using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Stubs.Http;

namespace Stubs.Blog
{
    /// <summary>
    /// Stand-in for the maker's security-news blog (Branding.Desktop.Config.BlogUrl, by default
    /// http://127.0.0.1:8080/blog). It publishes the .html files of a folder as articles: the
    /// first line of a file is its title and the file's last write time its publication time.
    /// GET feed lists them, newest first, as JSON items with title, url and created (Unix
    /// seconds); GET articles/&lt;file&gt; sends an article.
    /// </summary>
    public class BlogServer : LocalHttpServer
    {
        private const string FEED_ENDPOINT = "feed";
        private const string ARTICLES_PATH = "articles/";

        private readonly string _articlesRoot;

        public BlogServer(string articlesRoot, int port = 8080)
            : base(port, "blog")
        {
            _articlesRoot = articlesRoot;
        }

        protected override void Handle(HttpListenerContext context, string path)
        {
            if (path == FEED_ENDPOINT)
            {
                WriteJson(context, 200, Feed());
                return;
            }

            string file = path.StartsWith(ARTICLES_PATH, StringComparison.Ordinal) ? FileBelow(_articlesRoot, path.Substring(ARTICLES_PATH.Length)) : null;
            if (file == null)
                WriteJson(context, 404, new { message = "no such article" });
            else
                WriteBytes(context, 200, "text/html; charset=utf-8", File.ReadAllBytes(file));
        }

        private object Feed()
        {
            return (Directory.Exists(_articlesRoot) ? Directory.GetFiles(_articlesRoot, "*.html") : new string[0])
                .Select(f => new FileInfo(f))
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .Select(f =>
                {
                    string title = File.ReadLines(f.FullName, Encoding.UTF8).FirstOrDefault()?.Trim() ?? f.Name;
                    long created = new DateTimeOffset(f.LastWriteTimeUtc).ToUnixTimeSeconds();
                    string url = $"{BaseUrl}/{ARTICLES_PATH}{Uri.EscapeDataString(f.Name)}";
                    return new { title, url, created };
                })
                .ToList();
        }
    }
}
