using System;
using System.IO;
using System.Text;
using Branding.Desktop;
using CyleRia.Api;
using Ionic.Zip;
using SharedDesktop;
using SharedDesktop.News;
using SharedDesktop.UI;
using Stubs.Blog;
using Stubs.Http;
using Stubs.ProductApi;
using Utilizr.Info;

namespace Security.Tests.Shared
{
    /// <summary>
    /// A sandbox for each test: a fresh root folder, cleared stored state and optional stub API and
    /// blog servers. Dispose stops the servers and reloads Config.
    /// </summary>
    internal sealed class Local : IDisposable
    {
        public string Root { get; }
        public ProductApiServer Api { get; }
        public BlogServer Blog { get; }

        public Local(bool servers = true)
        {
            Root = Path.Combine(AppInfo.DirectoryRootPath, "shared-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);

            // The files are deleted and then each singleton is reloaded, so no state from an
            // earlier test leaks in.
            foreach (var file in new[] { "settings.json", "credentials.json", "selmenex-news.json", "account.json", UIState.FileName })
                File.Delete(Path.Combine(AppInfo.DataDirectory, file));
            Settings.ReloadInstance();
            ApiCredentials.ReloadInstance();
            NewsCache.ReloadInstance();
            CyleRia.User.Account.ReloadInstance();
            UIState.ReloadInstance();

            // Without servers, Api and Blog stay null, which Dispose allows for.
            if (!servers)
                return;
            Api = new ProductApiServer(Folder("releases"), LocalHttpServer.FreePort());
            Blog = new BlogServer(Folder("blog"), LocalHttpServer.FreePort());
            // Config points at the stub servers until Config.ReloadInstance in Dispose.
            Config.Instance.ApiServiceUrl = Api.BaseUrl;
            Config.Instance.BlogUrl = Blog.BaseUrl;
        }

        public string Folder(string name)
        {
            return Directory.CreateDirectory(Path.Combine(Root, name)).FullName;
        }

        public static string Zip(string path, params (string Name, string Text)[] files)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var zip = new ZipFile())
            {
                foreach (var file in files)
                    zip.AddEntry(file.Name, Encoding.UTF8.GetBytes(file.Text));
                zip.Save(path);
            }
            return path;
        }

        public static void SignIn()
        {
            // The token is saved so code that reloads credentials from disk also sees a signed-in
            // user.
            ApiCredentials.Instance.ApiToken = "token";
            ApiCredentials.SaveInstance();
        }

        public void Dispose()
        {
            Api?.Dispose();
            Blog?.Dispose();
            Config.ReloadInstance();
        }
    }
}
