using System;
using System.IO;
using System.Net;

namespace Utilizr.Network
{
    public static class NetUtil
    {
        private const int BUFFER_SIZE = 81920;
        private const int REACHABLE_TIMEOUT_MS = 10000;

        public static long GetDownloadSize(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "HEAD";
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                return response.ContentLength;
            }
        }

        public static void DownloadFile(string url, string path, Action<double, long, long> progress)
        {
            long existing = File.Exists(path) ? new FileInfo(path).Length : 0;

            var request = (HttpWebRequest)WebRequest.Create(url);
            if (existing > 0)
                request.AddRange(existing);

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (existing > 0 && (ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
            {
                // The file is already whole.
                ex.Response.Dispose();
                progress?.Invoke(1, existing, existing);
                return;
            }

            using (response)
            {
                bool resumed = response.StatusCode == HttpStatusCode.PartialContent;
                long read = resumed ? existing : 0;
                long size = response.ContentLength < 0 ? -1 : read + response.ContentLength;

                using (var input = response.GetResponseStream())
                using (var output = new FileStream(path, resumed ? FileMode.Append : FileMode.Create, FileAccess.Write))
                {
                    var buffer = new byte[BUFFER_SIZE];
                    int count;
                    while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, count);
                        read += count;
                        progress?.Invoke(size > 0 ? (double)read / size : 0, read, size);
                    }
                }
            }
        }

        public static bool UrlReachable(string url)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "HEAD";
                request.Timeout = REACHABLE_TIMEOUT_MS;
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                ex.Response.Dispose();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
