using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Stubs.Http;

namespace Stubs.ProductApi
{
    /// <summary>
    /// Stand-in for the maker's product API (Branding.Desktop.Config.ApiServiceUrl, by default
    /// http://127.0.0.1:8080/api). It serves the release manifest and the update packages from a
    /// folder: each sub-folder of the root is a release stream holding one zip per release, named
    /// by its version (updates/5.16.0.zip under live). GET version lists, per stream, the newest
    /// release and the address it is downloaded from; GET updates/&lt;stream&gt;/&lt;file&gt; sends the
    /// package. There is no account, licence or billing service behind it: every other call is
    /// refused as not signed in (401), so no account is ever paid or licensed through it.
    /// </summary>
    public class ProductApiServer : LocalHttpServer
    {
        private const string VERSION_ENDPOINT = "version";
        private const string UPDATES_PATH = "updates/";

        private readonly string _releasesRoot;

        public ProductApiServer(string releasesRoot, int port = 8080)
            : base(port, "api")
        {
            _releasesRoot = releasesRoot;
        }

        protected override void Handle(HttpListenerContext context, string path)
        {
            string method = context.Request.HttpMethod;
            if (path == VERSION_ENDPOINT && method == "GET")
            {
                WriteJson(context, 200, new { result = new { streams = Releases() } });
                return;
            }

            if (path.StartsWith(UPDATES_PATH, StringComparison.Ordinal) && (method == "GET" || method == "HEAD"))
            {
                string file = FileBelow(_releasesRoot, path.Substring(UPDATES_PATH.Length));
                if (file == null)
                    WriteJson(context, 404, new { message = "no such package" });
                else
                    WriteBytes(context, 200, "application/zip", File.ReadAllBytes(file));
                return;
            }

            WriteJson(context, 401, new { message = "not signed in: this server has no accounts" });
        }

        private Dictionary<string, object> Releases()
        {
            var releases = new Dictionary<string, object>();
            if (!Directory.Exists(_releasesRoot))
                return releases;

            foreach (string streamDir in Directory.GetDirectories(_releasesRoot).OrderBy(d => d, StringComparer.Ordinal))
            {
                var newest = Directory.GetFiles(streamDir, "*.zip")
                    .Select(f => new { File = f, Version = ParseVersion(Path.GetFileNameWithoutExtension(f)) })
                    .Where(r => r.Version != null)
                    .OrderByDescending(r => r.Version)
                    .FirstOrDefault();
                if (newest == null)
                    continue;

                string stream = Path.GetFileName(streamDir);
                string url = $"{BaseUrl}/{UPDATES_PATH}{Uri.EscapeDataString(stream)}/{Uri.EscapeDataString(Path.GetFileName(newest.File))}";
                releases[stream] = new { version = newest.Version.ToString(), url };
            }
            return releases;
        }

        private static Version ParseVersion(string text)
        {
            return Version.TryParse(text, out var version) ? version : null;
        }
    }
}
