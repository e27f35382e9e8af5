using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;
using Stubs.Blog;
using Stubs.ProductApi;

namespace Stubs
{
    /// <summary>
    /// Starts the product API and blog stand-ins where a brandConfig.json points them and serves
    /// until the process is stopped: Stubs.exe &lt;brandConfig.json&gt; &lt;releases folder&gt; &lt;blog folder&gt;.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var config = JObject.Parse(File.ReadAllText(args[0]));
            using (var api = new ProductApiServer(Directory.CreateDirectory(args[1]).FullName, new Uri((string)config["ApiServiceUrl"]).Port))
            using (var blog = new BlogServer(Directory.CreateDirectory(args[2]).FullName, new Uri((string)config["BlogUrl"]).Port))
            {
                Console.WriteLine("Serving " + api.BaseUrl + " and " + blog.BaseUrl);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
