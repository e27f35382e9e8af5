using System.Diagnostics;

namespace Utilizr
{
    /// <summary>
    /// Lets an action through at most once per interval and drops the rest, e.g. to thin out
    /// progress updates.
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

        /// <summary>
        /// Runs the action on the calling thread, unless one already ran within the interval; then
        /// it is dropped, not delayed.
        /// </summary>
        public void ExecuteActionDrop(Async.Action action)
        {
            lock (_lock)
            {
                if (_sinceLast.IsRunning && _sinceLast.ElapsedMilliseconds < _intervalMs)
                    return;
                _sinceLast.Restart();
            }
            action();
        }
    }
}
