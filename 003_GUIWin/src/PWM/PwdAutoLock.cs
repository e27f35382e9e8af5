using System;
using System.Threading;

namespace PWM
{
    // Locks an open vault after Timeout without activity; ShowWarning is raised WarningTime
    // before, and CanLockCheck lets the app hold the lock off.
    public static class PwdAutoLock
    {
        private static readonly Timer _timer = new Timer(Elapsed);
        private static bool _warned;

        public static TimeSpan Timeout { get; set; } = TimeSpan.FromMinutes(15);

        public static TimeSpan WarningTime { get; set; } = TimeSpan.FromMinutes(1);

        public static event EventHandler<CanLockCheckEventArgs> CanLockCheck;
        public static event EventHandler ShowWarning;

        /// <summary>
        /// Capped at Timeout so the warning never comes before the countdown starts: 15 min
        /// timeout, 1 min warning fires at 14, locks at 15.
        /// </summary>
        private static TimeSpan WarningLead => WarningTime < Timeout ? WarningTime : Timeout;

        public static void InvalidateAutoLock()
        {
            lock (_timer)
            {
                // Cleared so the next fire warns before it can lock.
                _warned = false;
                // A locked vault needs no countdown, so the timer is stopped.
                if (PwdManager.IsLocked)
                    _timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                else
                    _timer.Change(Timeout - WarningLead, System.Threading.Timeout.InfiniteTimeSpan);
            }
        }

        private static void Elapsed(object state)
        {
            bool warn;
            lock (_timer)
            {
                if (PwdManager.IsLocked)
                    return;
                // The first fire only warns and re-arms; the second fire may lock.
                warn = !_warned;
                if (warn)
                {
                    _warned = true;
                    _timer.Change(WarningLead, System.Threading.Timeout.InfiniteTimeSpan);
                }
            }

            // Events are raised outside the lock so slow handlers do not hold it.
            if (warn)
            {
                ShowWarning?.Invoke(null, EventArgs.Empty);
                return;
            }

            var args = new CanLockCheckEventArgs { InLockableState = true };
            CanLockCheck?.Invoke(null, args);
            if (args.InLockableState)
                PwdManager.Lock();
            else
                InvalidateAutoLock();
        }
    }
}
