/*
 * Downloads a URL to a local file and unpacks zip archives with Ionic.Zip, reporting progress to
 * caller callbacks as fractions from 0 to 1. DownloadFile reuses an existing file whose length
 * matches the remote size, switches to a GUID-named temp file when the target is locked, and turns
 * web failures into DownloadNotFoundException or DownloadFailedException. ExtractFile can skip the
 * work when the folder already holds as many files as the archive has entries. On any extract
 * failure it deletes both the folder and the zip before throwing ZipExtractFailedException, and
 * SDKDownloader branches on these types to decide whether to retry.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using Ionic;
using Ionic.Zip;
using Utilizr;
using Utilizr.FileSystem;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Network;
using Utilizr.Threading;

namespace SharedDesktop
{
    /// <summary>
    /// Common base for the three failure types below, so callers can catch every downloader failure
    /// at once or tell them apart by subclass.
    /// </summary>
    public class FileDownloaderException : Exception
    {
        public FileDownloaderException(string message)
            : base(message)
        {

        }

        public FileDownloaderException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }

    public class DownloadNotFoundException : FileDownloaderException
    {
        public DownloadNotFoundException(string message)
            : base(message)
        {

        }

        public DownloadNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }

    public class DownloadFailedException : FileDownloaderException
    {
        public DownloadFailedException(string message)
            : base(message)
        {

        }

        public DownloadFailedException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }

    public class ZipExtractFailedException : FileDownloaderException
    {
        public ZipExtractFailedException(string message)
            : base(message)
        {

        }

        public ZipExtractFailedException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }

    public static class FileDownloader
    {
        public delegate void DownloadProgress(double progress);
        /// <summary>
        /// Receives the fraction of entries extracted plus the raw counts; the first call is (0, 0,
        /// 0) and a successful run ends with the entry count given twice.
        /// </summary>
        public delegate void ExtractProgress(double progress, int filesExtracted, int totalFiles);

        static string LogCat(string customLogCat)
        {
            return customLogCat ?? "FileDownloader";
        }

        /// <summary>
        /// Builds a path of the form tempfile{GUID}.tmp inside the system temp folder, creating
        /// that folder if it is missing; any error is logged and rethrown.
        /// </summary>
        static string GetTempFilename(string path, string customLogCat = null)
        {
            string tempFilename = null;

            string logCat = LogCat(customLogCat);
            try
            {
                bool exists = true;

                string tempPath = Path.GetTempPath();
                Log.Info(logCat, "Looking for temp folder at " + tempPath);

                if (!Directory.Exists(tempPath))
                {
                    Log.Info(logCat, "Temp folder " + tempPath + " does not exists! Attempting to create.");
                    Directory.CreateDirectory(tempPath);
                }

                while (exists)
                {
                    tempFilename = Path.Combine(tempPath, string.Format("tempfile{0}.tmp", Guid.NewGuid()));
                    exists = File.Exists(path);
                    Log.Info(logCat, string.Format("Set {0} as temp file, which exists: {1}", tempFilename, exists));
                }

                return Path.Combine(path, tempFilename);
            }
            catch (Exception e)
            {
                Log.Exception(logCat, e, "Error getting temp filename");
                throw;
            }
        }

        /// <summary>
        /// Returns true only if the file opens for read and write with no sharing, so a missing
        /// file, a lock held by another process or denied access all give false.
        /// </summary>
        public static bool CanAccessFile(string filename)
        {
            try
            {
                using (File.Open(filename, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the path actually written, which differs from filename when the existing file
        /// was locked and a temp path was used instead, so callers must use the returned value.
        /// </summary>
        public static string DownloadFile(string url, string filename, DownloadProgress downloadProgress = null, string customLogCat = null)
        {
            string logCat = LogCat(customLogCat);
            try
            {
                if (downloadProgress != null)
                    downloadProgress(0);

                string filepath = Path.GetDirectoryName(filename);
                if (File.Exists(filename))
                {
                    // A locked target cannot be overwritten, so the download goes to a fresh temp
                    // file rather than failing.
                    if (!CanAccessFile(filename))
                        filename = GetTempFilename(filepath);
                }

                string dir = Path.GetDirectoryName(filename);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

				try
                {
	                if (File.Exists(filename))
	                {
	                    var fileInfo = new FileInfo(filename);
	                    // Cleared first so that deleting or overwriting this file below is not
	                    // blocked by the read-only attribute.
	                    fileInfo.IsReadOnly = false;
	                    long downloadSize = NetUtil.GetDownloadSize(url);
	                    // Equal lengths, for example 5,000 and 5,000 bytes, return early with no
	                    // download; a larger local file is deleted; a smaller one is left in place
	                    // for NetUtil.DownloadFile.
	                    if (fileInfo.Length == downloadSize)
	                    {
	                        Log.Info(logCat, "File has already been downloaded");
	                        return filename;
	                    }
	                    else if (fileInfo.Length > downloadSize)
	                        File.Delete(filename);
	                }

                    // Chunk reports from NetUtil go through this RateLimiter built with 100, which
                    // limits how often the caller's callback runs.
                    var rateLimiter = new RateLimiter(100);

                    NetUtil.DownloadFile(url, filename, (double percent, long read, long totalSize) =>
                    {
                        rateLimiter.ExecuteActionDrop(new Utilizr.Async.Action(() =>
                        {
                            // Progress is bytes read over total size, so 2,500 of 10,000 bytes
                            // gives 0.25; the percent argument is not used.
                            double downloaded = (double)read / totalSize;
                            if (downloadProgress != null)
                                downloadProgress(downloaded);
                        }));
                    });

                    if (downloadProgress != null)
                        downloadProgress(1);
                }
                catch (WebException e)
                {
                    // Only an HTTP protocol error carrying a 404 response becomes
                    // DownloadNotFoundException, which SDKDownloader treats as permanent.
                    if (e.Status == WebExceptionStatus.ProtocolError && e.Response != null && ((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.NotFound)
                        throw new DownloadNotFoundException(url + " not found: " + e.Message, e);

                    // Every other WebException, such as a timeout or another status code, becomes
                    // DownloadFailedException, which SDKDownloader retries.
                    throw new DownloadFailedException("File download exception: " + e.Message, e);
                }

            }
            catch (Exception e)
            {
                // Rethrows unchanged, so the exceptions above and non-web errors such as IO
                // failures reach the caller as thrown.
                Log.Exception(logCat, e, $"Exception downloading file: {url}");
                throw;
            }

            return filename;
        }

        /// <summary>
        /// Extracts zipFile into extractDir and returns extractDir; with skipIfFileCountMatches, an
        /// existing folder whose file count equals zip.Entries.Count is treated as already
        /// extracted.
        /// </summary>
        public static string ExtractFile(string extractDir, string zipFile, ExtractProgress progress = null, bool skipIfFileCountMatches = true, string customLogCat = null)
        {
            string logCat = LogCat(customLogCat);
            Log.Info(logCat, "Extracting zip file to " + extractDir);

            try
            {
                if (progress != null)
                    progress(0, 0, 0);

                // Thrown inside the try, so this case also passes through the catch below, which
                // deletes extractDir and wraps it in another ZipExtractFailedException.
                if (!File.Exists(zipFile))
                    throw new ZipExtractFailedException("Zip file does not exist, aborting extract: " + zipFile);

                Log.Debug(logCat, $"Opening zip file with ionic zip");
                using (var zip = new Ionic.Zip.ZipFile(zipFile))
                {
                    if (skipIfFileCountMatches && Directory.Exists(extractDir))
                    {
                        Log.Info(logCat, "Comparing file count to see if we need to extract or not: " + extractDir);
                        var fileCount = SoftwareUpdate.FileCount.CountFiles(extractDir);
                        // Only counts are compared, not contents: a folder of 12 files beside a
                        // 12-entry zip is skipped even if the files differ.
                        if (fileCount == zip.Entries.Count)
                        {
                            Log.Info(logCat, "Files match count, skipping extraction");
                            if (progress != null)
                                progress(1, zip.Entries.Count, zip.Entries.Count);

                            return extractDir;
                        }

                        Log.Info(logCat, $"Files do not match extract count, extracting [Files={fileCount} Zip={zip.Entries.Count}]");
                    }

                    zip.ExtractProgress += (object sender, Ionic.Zip.ExtractProgressEventArgs args) =>
                    {
                        if (args.EventType == ZipProgressEventType.Extracting_AfterExtractEntry)
                        {
                            Log.Info(logCat, "Extracting: {0}", args.CurrentEntry.FileName);
                            double percent = (double)args.EntriesExtracted / args.EntriesTotal;
                            if (progress != null)
                                progress(percent, args.EntriesExtracted, args.EntriesTotal);

                            Log.Debug(logCat, $"Extracting: {args.EntriesExtracted}/{args.EntriesTotal}");
                        }
                        else if (args.EventType == ZipProgressEventType.Extracting_ExtractEntryWouldOverwrite)
                        {
                            // Because ExtractAll is called with InvokeExtractProgressEvent, each
                            // clash with an existing file raises this event, and the entry is then
                            // set to overwrite silently.
                            args.CurrentEntry.ExtractExistingFile = ExtractExistingFileAction.OverwriteSilently;
                        }
                    };

                    zip.ExtractAll(extractDir, ExtractExistingFileAction.InvokeExtractProgressEvent);

                    // An empty archive counts as a failure, so the catch removes the folder and
                    // zip just as for any other error.
                    if (zip.Entries.Count == 0)
                        throw new ZipExtractFailedException("Extracted file does not contain any entries!");

                    Log.Info(logCat, "Extracted zip");
                    if (progress != null)
                        progress(1, zip.Entries.Count, zip.Entries.Count);
                }
            }
            catch (Exception e)
            {
                Log.Exception(logCat, e, "Error extracting file");

                try { FileSystem.RemoveTree(extractDir); } catch { } // don't leave around a half extracted version (normally software update would skip being partial extract)
                try { File.Delete(zipFile); } catch { } // delete the zip file so we don't get into a scenario where the downloaded zip extracts will always fail

                // Every failure, including those thrown above, reaches the caller as
                // ZipExtractFailedException with the original kept as inner exception.
                throw new ZipExtractFailedException("Error extracting file", e);
            }

            Log.Debug(logCat, "Returning directory " + extractDir);
            return extractDir;
        }
    }
}
