/*
 * Keeps an SDK folder up to date by downloading and extracting a zip through FileDownloader,
 * retrying on failure, and maps progress statuses to translated text. DownloadAndExctractZipFile
 * first checks the extract folder against the MD5 list held by SavapiCheck and finishes with no
 * network access if every listed file matches. Otherwise it downloads and extracts; on failure it
 * reports a status, waits two seconds and loops, stopping at once on a 404 and, when
 * infiniteRetries is false, after the first failure.
 */
using System;
using System.IO;
using GetText;
using Utilizr;
using Utilizr.Async;
using Utilizr.Crypto;
using Utilizr.Logging;
using Utilizr.Network;
using SharedDesktop;
using Utilizr.Info;
using Utilizr.FileSystem;

namespace SharedDesktop
{
    public static class SDKDownloaderEx
    {
        /// <summary>
        /// Returns the localized message for a status, or null for the nine statuses without a
        /// case, among them ExtractionFailed, which DownloadAndExctractZipFile itself reports, so
        /// callers must handle null.
        /// </summary>
        public static GetText.ITranslatable ToTranslatable(this SDKDownloader.SDKStatus status)
        {
            switch (status)
            {
                case SDKDownloader.SDKStatus.DownloadingDefinitions: return L._i("Downloading definitions...");
                case SDKDownloader.SDKStatus.WaitingInternetConnection: return L._i("Waiting for internet connection...");
                case SDKDownloader.SDKStatus.ConnectionNotEstablished: return L._i("Internet connection not established");
                case SDKDownloader.SDKStatus.ExtractDefinitions: return L._i("Extracting definitions...");
                case SDKDownloader.SDKStatus.DownloadComplete: return L._i("Definitions download complete...");
                case SDKDownloader.SDKStatus.RealtimeSetup: return L._i("Realtime setup...");
                case SDKDownloader.SDKStatus.LoadingAntivirusEngine: return L._i("Loading antivirus engine...");
                case SDKDownloader.SDKStatus.LoadingUserInterface: return L._i("Loading user interface...");
                case SDKDownloader.SDKStatus.LoadedAntivirusEngine: return L._i("Loaded");
                case SDKDownloader.SDKStatus.UpdatingSDK: return L._i("Updating antivirus engine...");
                case SDKDownloader.SDKStatus.InstallingSDK: return L._i("Installing antivirus engine...");
                case SDKDownloader.SDKStatus.ApplyingDefinitionsUpdate: return L._i("Applying definitions update...");
                case SDKDownloader.SDKStatus.DownloadingUpdates: return L._i("Downloading updates...");
                case SDKDownloader.SDKStatus.ExtractUpdates: return L._i("Extracting updates...");
                default:
                    return null;
            }
        }
    }

    public static class SDKDownloader
    {
        public delegate void DownloadCompleted();
        public delegate void DownloadProgress(double progress, SDKStatus status);
        public delegate void DownloadError(Exception e);

        public enum SDKStatus
        {
            DownloadingDefinitions,
            WaitingInternetConnection,
            ConnectionNotEstablished,
            ExtractDefinitions,
            DownloadComplete,
            RealtimeSetup,
            LoadingAntivirusEngine,
            LoadingUserInterface,
            LoadedAntivirusEngine,
            UpdatingSDK,
            InstallingSDK,
            ApplyingDefinitionsUpdate,
            DownloadingUpdates,
            ExtractUpdates,
            Downloading,
            DownloadingUpdate,
            InstallingDefinitionsUpdate,
            ExtractingDefinitions,
            InstallingAv,
            InitialisingAv,
            InstalledAv,
            Completed,
            ExtractionFailed
        }

        #region Variables

        static string LogCat => "SDKDownloader";

        #endregion

        /// <summary>
        /// Blocks the calling thread until the SDK is in place; completeDelegate runs only after
        /// success and errorDelegate just before an exception is rethrown, so at most one of them
        /// fires per call.
        /// </summary>
        public static void DownloadAndExctractZipFile(string url, string downloadPath, string extractPath, DownloadProgress progressDelegate = null, DownloadCompleted completeDelegate = null, DownloadError errorDelegate = null, bool infiniteRetries = true)
        {
            void ReportProgress(double progress, SDKStatus status)
            {
                if (progressDelegate != null)
                    progressDelegate(progress, status);
            }

            // Both phases report under the update statuses; the extract counts are dropped and
            // only the fraction is passed on.
            void downloadProgress(double percent) => ReportProgress(percent, SDKStatus.DownloadingUpdates);
            void extractProgress(double percent, int extected, int total) => ReportProgress(percent, SDKStatus.ExtractUpdates);


            string saveFile = string.Empty;
            while (true)
            {
                try
                {
                    // Checked on every pass, so after a failed extract, where FileDownloader
                    // deletes the folder and zip, the next pass downloads again instead of
                    // trusting leftovers.
                    if (IsCachedSavapiValid(extractPath))
                    {
                        Log.Info("Using cached SavAPI.zip");
                        break;
                    }

                    Log.Info(LogCat, "Downloading and exctracting sdk zip: " + url);

                    if (!Directory.Exists(downloadPath))
                        Directory.CreateDirectory(downloadPath);

                    Uri fileUrl = new Uri(url);
                    ReportProgress(0, SDKStatus.DownloadingUpdates);
                    // The saved name is the last segment of the URL, so a URL ending in SavAPI.zip
                    // is saved as downloadPath\SavAPI.zip.
                    saveFile = Path.Combine(downloadPath, Path.GetFileName(url));

                    // DownloadFile may have switched to a temp file when the target was locked, so
                    // extraction must read the returned path.
                    saveFile = FileDownloader.DownloadFile(fileUrl.AbsoluteUri, saveFile, downloadProgress, LogCat);

                    ReportProgress(1, SDKStatus.DownloadComplete);
                    Log.Info(LogCat, "Downloaded sdk file " + fileUrl.AbsolutePath);
                    // Passing true lets ExtractFile skip extraction when the folder already has as
                    // many files as the zip has entries.
                    FileDownloader.ExtractFile(extractPath, saveFile, extractProgress, true, LogCat);

                    break;
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex, "Exception downloading updates");
                    // A missing file is not retried even with infiniteRetries, since another
                    // attempt would get the same 404.
                    if (ex is DownloadNotFoundException)
                    {
                        if (errorDelegate != null)
                            errorDelegate(ex);

                        throw;
                    }
                    else if (ex is DownloadFailedException)
                    {
                        // Probes the URL to pick the status: reachable gives
                        // ConnectionNotEstablished, unreachable gives WaitingInternetConnection,
                        // both sent with progress 0.
                        var status = Utilizr.Network.NetUtil.UrlReachable(url) ? SDKStatus.ConnectionNotEstablished : SDKStatus.WaitingInternetConnection;
                        ReportProgress(0, status);
                        Log.Info(LogCat, $"Download failed, {status}");
                    }
                    else if (ex is ZipExtractFailedException)
                        ReportProgress(0, SDKStatus.ExtractionFailed);

                    // Every failure other than a 404, including ones of none of the three types
                    // such as a malformed URL, waits two seconds here before retrying or giving
                    // up.
                    Utilizr.Async.Sleeper.Sleep(2000);

                    // With infiniteRetries false the first failure ends the call; with the default
                    // true the loop only exits through success or a 404.
                    if (!infiniteRetries)
                    {
                        if (errorDelegate != null)
                            errorDelegate(ex);

                        throw;
                    }
                }
            }

            Log.Info(LogCat, "Download complete, cleaning up");

            if (completeDelegate != null)
                completeDelegate();
        }

        /// <summary>
        /// Returns true only when every entry in the SavapiCheck hash list has a file under
        /// savapiDir with a matching MD5; a missing folder, an unloaded list or any error gives
        /// false.
        /// </summary>
        static bool IsCachedSavapiValid(string savapiDir)
        {
            try
            {
                if (!Directory.Exists(savapiDir))
                {
                    Log.Info(LogCat, $"{savapiDir} does not exist");
                    return false;
                }

                if (Loadable<SavapiCheck>.Instance.FileHashses == null)
                {
                    Log.Info(LogCat, $"{savapiDir} Unable to load hash list");
                    return false;
                }

                int verifiedFilesCount = 0;
                foreach (var filePath in Directory.GetFiles(savapiDir, "*", SearchOption.AllDirectories))
                {
                    // Turns an absolute path into the list's key form: for savapiDir C:\sdk,
                    // C:\sdk\Bin\A.dll becomes bin\a.dll, with backslash separators, trimmed edges
                    // and lower case.
                    string path = filePath.Remove(0, savapiDir.Length)
                                        .Replace(Path.DirectorySeparatorChar, '\\')
                                        .Trim('\\')
                                        .ToLowerInvariant();

                    // Files not named in the list are ignored, so extra files in the folder do not
                    // change the result.
                    if (Loadable<SavapiCheck>.Instance.FileHashses.TryGetValue(path, out var expectedHash))
                    {
                        using (var file = File.OpenRead(filePath))
                        {
                            string actualHash = Hash.MD5(file);
                            if (actualHash == expectedHash)
                            {
                                verifiedFilesCount++;
                            }
                            else
                            {
                                Log.Info(LogCat, $"{path} not verified -- Expected={expectedHash} Actual={actualHash}");
                                continue;
                            }
                        }                        
                    }
                }

                // With 3 listed files, all 3 verified gives true; one wrong hash or one missing
                // file leaves 2 and gives false.
                if (verifiedFilesCount == Loadable<SavapiCheck>.Instance.FileHashses.Count)
                    return true;
            }
            catch (Exception e)
            {
                // Errors such as an unreadable file are logged and fall through to false, so the
                // caller downloads again.
                Log.Exception(e, "Reading SavapiCheck");
            }

            return false;
        }
    }
}
