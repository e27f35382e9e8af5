using System.Diagnostics;

namespace Utilizr
{
    /// <summary>
    /// Runs the action at most once per interval. Calls that arrive too early are dropped, not
    /// queued.
    /// </summary>
    public class RateLimiter
    {
        private readonly long _intervalMs;
        private readonly Stopwatch _sinceLast = new Stopwatch();
        private readonly object _lock = new object();

        public RateLimiter(int intervalMs)
        {
            _intervalMs = intervalMs;
        }

        public void ExecuteActionDrop(Async.Action action)
        {
            lock (_lock)
            {
                // The stopwatch starts stopped, so the first call always runs.
                if (_sinceLast.IsRunning && _sinceLast.ElapsedMilliseconds < _intervalMs)
                    return;
                _sinceLast.Restart();
            }
            action();
        }
    }
}
