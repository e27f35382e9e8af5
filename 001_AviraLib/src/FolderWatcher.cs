using System;
using System.IO;
using System.Threading;
using Avira.SavapiNET;
using Utilizr.Logging;

namespace AviraLib
{
    /// <summary>
    /// Scans files created or renamed anywhere under the folder, each on a thread-pool thread.
    /// </summary>
    public class FolderWatcher
    {
        private const string LogCat = "folder-watcher";

        private readonly Antivirus _antivirus;
        private readonly FileSystemWatcher _watcher;

        public event EventHandler<ScanItemFoundArgs> VirusFound;

        public bool Enabled
        {
            get { return _watcher.EnableRaisingEvents; }
            set { _watcher.EnableRaisingEvents = value; }
        }

        public FolderWatcher(Antivirus antivirus, string path)
        {
            _antivirus = antivirus;
            _watcher = new FileSystemWatcher(path) { IncludeSubdirectories = true, NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite };
            _watcher.Created += (s, e) => ThreadPool.QueueUserWorkItem(_ => Scan(e.FullPath));
            _watcher.Renamed += (s, e) => ThreadPool.QueueUserWorkItem(_ => Scan(e.FullPath));
        }

        /// <summary>
        /// The watcher is disposed, so this instance cannot be re-enabled.
        /// </summary>
        public void Stop()
        {
            _watcher.EnableRaisingEvents = false;
            _watcher.Dispose();
        }

        /// <summary>
        /// Waits 500 ms before each of up to 20 attempts, about 10 s in total, while the file may
        /// still be held open. A file that disappears is dropped. After 20 IOExceptions it is
        /// abandoned without logging.
        /// </summary>
        private void Scan(string file)
        {
            for (int attempt = 0; attempt < 20; attempt++)
            {
                Thread.Sleep(500);
                if (!File.Exists(file))
                    return;
                try
                {
                    var result = _antivirus.ScanFile(file, false);
                    // Clean files raise no event.
                    if (result.ScanAnswer != ScanStatus.Clean)
                        VirusFound?.Invoke(this, Antivirus.ToFoundArgs(result));
                    return;
                }
                catch (IOException)
                {
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex);
                    return;
                }
            }
        }
    }
}
