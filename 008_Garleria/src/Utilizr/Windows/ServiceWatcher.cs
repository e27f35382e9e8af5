using System;
using System.Threading;
using Utilizr.Async;
using Utilizr.Logging;

namespace Utilizr.Windows
{
    public class ServiceWatcher
    {
        private static readonly TimeSpan Interval = TimeSpan.FromSeconds(5);

        private readonly string _serviceName;
        private int _watching;

        public event EventHandler Stopped;

        public ServiceWatcher(string serviceName)
        {
            _serviceName = serviceName;
        }

        public void WatchAsync()
        {
            if (Interlocked.Exchange(ref _watching, 1) == 1)
                return;

            AsyncHelper.BeginExecute(() =>
            {
                bool wasRunning = false;
                while (true)
                {
                    try
                    {
                        bool running = ServiceUtil.IsRunning(_serviceName);
                        if (wasRunning && !running)
                            Stopped?.Invoke(this, EventArgs.Empty);
                        wasRunning = running;
                    }
                    catch (Exception ex)
                    {
                        Log.Exception("service-watcher", ex, _serviceName);
                    }
                    Thread.Sleep(Interval);
                }
            });
        }
    }
}
