/*
 * Throttles repeat notifications: a given URL and process id pair may notify again only after 30
 * seconds. Expired entries are purged in the background at most once an hour, triggered from
 * CanNotify.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utilizr.Async;
using Utilizr.Crypto;
using Utilizr.Logging;


namespace Engine.Win.UrlBlock
{
    class NotificationLimiter
    {
        /// <summary>
        /// Maps an MD5 of "url-processId" to the time the pair may notify again, not the time a
        /// notification was sent.
        /// </summary>
        Dictionary<string, DateTime> _recentNotifications;
        DateTime _lastCleanup;
        private object DICT_LOCK = new object();
        const int CLEANUP_INTERVAL = 3600000;

        public NotificationLimiter()
        {
            _recentNotifications = new Dictionary<string, DateTime>();
            _lastCleanup = DateTime.UtcNow;
        }

        public bool CanNotify(string url, uint processId)
        {
            var hash = Utilizr.Crypto.Hash.MD5($"{url}-{processId}");
            bool canNotify = true;

            lock (DICT_LOCK)
            {
                DateTime timeSentNotification;
                // Example: a first call at t=0 is allowed and stores t+30 s. A call at t=10 is
                // refused without extending the window. A call at t=31 is allowed and stores t+61
                // s.
                if (_recentNotifications.TryGetValue(hash, out timeSentNotification)
                    && DateTime.UtcNow < timeSentNotification)
                {
                    canNotify = false;
                }

                if (canNotify)
                {
                    _recentNotifications[hash] = DateTime.UtcNow.AddSeconds(30);
                }
            }

            // Remove old notification
            if ((DateTime.UtcNow - _lastCleanup).TotalMilliseconds > CLEANUP_INTERVAL)
            {
                // Cleanup runs asynchronously, and only when a call arrives more than
                // CLEANUP_INTERVAL milliseconds after the last cleanup.
                _lastCleanup = DateTime.UtcNow;
                Utilizr.Async.AsyncHelper.BeginExecute(Cleanup);
            }

            return canNotify;
        }

        void Cleanup()
        {
            lock (DICT_LOCK)
            {
                // ToList collects the expired entries before any removal, because a dictionary
                // can't be changed while it is still being enumerated.
                foreach (var i in _recentNotifications.Where(i => i.Value < DateTime.UtcNow).ToList())
                {
                    _recentNotifications.Remove(i.Key);
                }
            }
        }
    }

}
