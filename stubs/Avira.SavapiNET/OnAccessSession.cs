// Stand-in for Avira.SavapiNET (see Savapi.cs): the on-access side, where the engine's file-system
// filter driver has every written file scanned. Here a FileSystemWatcher over WatchedFolders (by
// default the user's profile) stands in for the driver; each file written there is scanned once it
// can be read, and the result raised as FileScanned.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Avira.SavapiNET
{
    public class OnAccessSession : IDisposable
    {
        public static List<string> WatchedFolders { get; } = new List<string> { Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) };

        private readonly object _lock = new object();
        private readonly Dictionary<string, DateTime> _pending = new Dictionary<string, DateTime>();
        private List<FileSystemWatcher> _watchers;
        private Timer _timer;

        public event EventHandler<FileStatusData> FileScanned;

        public bool ScanArchives { get; set; }

        public bool Enabled
        {
            get { lock (_lock) return _watchers != null; }
            set
            {
                lock (_lock)
                {
                    if (value == (_watchers != null))
                        return;
                    if (value)
                        Start();
                    else
                        Stop();
                }
            }
        }

        private void Start()
        {
            _watchers = WatchedFolders.Where(Directory.Exists).Select(folder =>
            {
                var watcher = new FileSystemWatcher(folder) { IncludeSubdirectories = true, NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size };
                watcher.Created += (s, e) => Written(e.FullPath);
                watcher.Changed += (s, e) => Written(e.FullPath);
                watcher.Renamed += (s, e) => Written(e.FullPath);
                watcher.EnableRaisingEvents = true;
                return watcher;
            }).ToList();
            _timer = new Timer(_ => ScanPending(), null, 100, 100);
        }

        private void Stop()
        {
            _timer.Dispose();
            _watchers.ForEach(w => w.Dispose());
            _watchers = null;
            _pending.Clear();
        }

        private void Written(string path)
        {
            lock (_lock)
                _pending[path] = DateTime.UtcNow;
        }

        /// <summary>
        /// A file is scanned once it has not been written for 300 ms and can be opened.
        /// </summary>
        private void ScanPending()
        {
            List<string> ready;
            lock (_lock)
            {
                ready = _pending.Where(p => (DateTime.UtcNow - p.Value).TotalMilliseconds > 300).Select(p => p.Key).ToList();
                ready.ForEach(p => _pending.Remove(p));
            }
            foreach (var path in ready)
            {
                if (!File.Exists(path))
                    continue;
                try
                {
                    FileScanned?.Invoke(this, Savapi.ScanFile(path, ScanArchives, false));
                }
                catch (IOException)
                {
                    Written(path);
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        public void Dispose()
        {
            Enabled = false;
        }
    }
}
