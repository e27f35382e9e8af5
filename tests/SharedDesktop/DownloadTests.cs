using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SharedDesktop;
using Utilizr.Crypto;
using Utilizr.Info;
using Xunit;

namespace Security.Tests.Shared
{
    public class DownloadTests
    {
        public DownloadTests() => TestEnvironment.Use();

        [Fact]
        public void AFileIsDownloadedOnceAndItsZipExtracted()
        {
            using (var local = new Local())
            {
                // A zip under releases/files is what the stub API serves at
                // /updates/files/pack.zip.
                byte[] published = File.ReadAllBytes(Local.Zip(Path.Combine(local.Root, "releases", "files", "pack.zip"), ("a.txt", "alpha"), ("b.txt", "beta")));
                string url = local.Api.BaseUrl + "/updates/files/pack.zip";
                string target = Path.Combine(local.Root, "downloads", "pack.zip");
                var progress = new List<double>();

                Assert.Equal(target, FileDownloader.DownloadFile(url, target, progress.Add));
                Assert.Equal(published, File.ReadAllBytes(target));
                // Progress is reported as a fraction, so a finished download ends at 1.
                Assert.Equal(1, progress.Last());

                // Already whole: only its size is asked for.
                int asked = local.Api.Requests.Count;
                Assert.Equal(target, FileDownloader.DownloadFile(url, target));
                // Skip(asked) keeps only the requests made by this second call.
                Assert.Equal(new[] { "HEAD /updates/files/pack.zip" }, local.Api.Requests.Skip(asked));

                // A target held open elsewhere is downloaded to a temp file instead.
                using (File.Open(target, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    // FileShare.None keeps the target from being written, so a different path
                    // comes back.
                    string temp = FileDownloader.DownloadFile(url, target);
                    Assert.StartsWith(Path.GetTempPath(), temp);
                    Assert.Equal(published, File.ReadAllBytes(temp));
                    // The temp copy is deleted here so it does not stay in the temp directory.
                    File.Delete(temp);
                }

                string extractDir = Path.Combine(local.Root, "extracted");
                var extracted = new List<int>();
                // The second callback argument counts finished entries, so it reaches 2 for the
                // two files.
                Assert.Equal(extractDir, FileDownloader.ExtractFile(extractDir, target, (p, done, total) => extracted.Add(done)));
                Assert.Equal("beta", File.ReadAllText(Path.Combine(extractDir, "b.txt")));
                Assert.Equal(2, extracted.Last());
            }
        }

        [Fact]
        public void AMissingFileAndABadZipFailAsTheirKinds()
        {
            using (var local = new Local())
            {
                // A file the stub does not serve surfaces as DownloadNotFoundException, not as a
                // generic HTTP error.
                Assert.Throws<DownloadNotFoundException>(() => FileDownloader.DownloadFile(local.Api.BaseUrl + "/updates/files/none.zip", Path.Combine(local.Root, "none.zip")));

                string bad = Path.Combine(local.Root, "bad.zip");
                File.WriteAllText(bad, "not a zip");
                string extractDir = local.Folder("half");
                File.WriteAllText(Path.Combine(extractDir, "old.txt"), "old");
                // A failed extract removes the whole target directory, including files that were
                // already in it, and the bad zip.
                Assert.Throws<ZipExtractFailedException>(() => FileDownloader.ExtractFile(extractDir, bad));
                Assert.False(Directory.Exists(extractDir));
                Assert.False(File.Exists(bad));

                // The same number of files already there counts as extracted.
                string zip = Local.Zip(Path.Combine(local.Root, "two.zip"), ("a.txt", "new"), ("b.txt", "new"));
                string done = local.Folder("done");
                File.WriteAllText(Path.Combine(done, "a.txt"), "old");
                File.WriteAllText(Path.Combine(done, "b.txt"), "old");
                Assert.Equal(done, FileDownloader.ExtractFile(done, zip));
                // Matching counts skip the extract, so existing files are not overwritten.
                Assert.Equal("old", File.ReadAllText(Path.Combine(done, "a.txt")));
            }
        }

        [Fact]
        public void TheEngineIsDownloadedOnceThenItsCopyIsCheckedByHash()
        {
            // The check file sits in the app directory. It is deleted and reloaded in finally so
            // other tests see no hashes.
            string checkFile = Path.Combine(AppInfo.AppDirectory, "savapi_check.json");
            using (var local = new Local())
            {
                try
                {
                    Local.Zip(Path.Combine(local.Root, "releases", "sdk", "savapi.zip"), ("savapi.dll", "engine"), ("vdf.dat", "definitions"));
                    // MD5 of each file's text, keyed by its name inside the zip.
                    File.WriteAllText(checkFile, JsonConvert.SerializeObject(new
                    {
                        FileHashses = new Dictionary<string, string> { ["savapi.dll"] = Hash.MD5("engine"), ["vdf.dat"] = Hash.MD5("definitions") }
                    }));
                    // The check is reloaded so it reads the file just written.
                    SavapiCheck.ReloadInstance();
                    string url = local.Api.BaseUrl + "/updates/sdk/savapi.zip";
                    string downloads = Path.Combine(local.Root, "sdk-downloads");
                    string engine = Path.Combine(local.Root, "engine");
                    var statuses = new List<SDKDownloader.SDKStatus>();
                    int completed = 0;

                    SDKDownloader.DownloadAndExctractZipFile(url, downloads, engine, (p, s) => statuses.Add(s), () => completed++, null, false);
                    Assert.Equal("engine", File.ReadAllText(Path.Combine(engine, "savapi.dll")));
                    Assert.Equal(1, completed);
                    Assert.Contains(SDKDownloader.SDKStatus.ExtractUpdates, statuses);

                    // A valid copy is used as it is, without asking the server.
                    int asked = local.Api.Requests.Count;
                    SDKDownloader.DownloadAndExctractZipFile(url, downloads, engine, null, () => completed++, null, false);
                    // No new request: matching hashes alone accept the copy.
                    Assert.Equal(asked, local.Api.Requests.Count);
                    Assert.Equal(2, completed);

                    // A changed file fails the check and sends it back to the server.
                    File.WriteAllText(Path.Combine(engine, "savapi.dll"), "tampered");
                    SDKDownloader.DownloadAndExctractZipFile(url, downloads, engine, null, null, null, false);
                    // Any new request shows that the hash mismatch led to a fresh fetch.
                    Assert.True(local.Api.Requests.Count > asked);
                }
                finally
                {
                    File.Delete(checkFile);
                    SavapiCheck.ReloadInstance();
                }
            }
        }
    }
}
