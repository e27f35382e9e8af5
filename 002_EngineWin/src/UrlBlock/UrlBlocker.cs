/*
 * Decides, for each URL reported by the network event filter, whether to allow it, warn about it
 * or block it. UrlIsSafe consults SafeList, then the cache, then the remote service, and stores
 * the service's answer. The event handler turns a bad category into a warning or a block depending
 * on the two Block flags. Whitelist and blacklist edits go to UserDomains, and SafeList's copy of
 * the whitelist is refreshed whenever UserDomains saves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Branding.Desktop;
using Utilizr;
using Utilizr.Async;
using Utilizr.Info;
using Utilizr.Logging;
using Engine.Win.ipc.UrlBlock;
using Engine.Win.UrlBlock.UrlApi.Requests;
using Utilizr.Rest;
using CyleRia.User;
using SharedDesktop.Model;

namespace Engine.Win.UrlBlock
{
    internal class UrlBlocker
    {
        const string LOG_CAT = "url_blocker";

        public event EventHandler<UrlBlockedEventArgs> UrlBlocked;
        public event EventHandler<UrlWarningEventArgs> UrlWarning;

        public bool IsEnabled { get; private set; }
        public bool BlockLowTrustSites { get; set; }
        public bool BlockCryptoSites { get; set; }

        private UrlApiClient _api;
        private UrlCache _cache;
        private EventFilter _eventFilter;

        private bool _verboseLogging;

        public UrlBlocker()
        {
            try
            {
                // Verbose per-URL logging is on only when a marker file exists in the data
                // directory. Any error while checking for it leaves logging off.
                _verboseLogging = File.Exists(Path.Combine(AppInfo.DataDirectory, "SSShared.EnableVebose"));
            }
            catch (Exception)
            {
                //ignore
            }

            _api = new UrlApiClient();
            _cache = new UrlCache();
            _eventFilter = new EventFilter();
            _eventFilter.UrlEvent += EventFilterOnUrlEvent;

            // The whitelist is loaded now and reapplied on every save, so entries added through
            // WhitelistUrl take effect without a restart. A failing reload is logged instead of
            // propagating to whoever raised Saved.
            SafeList.SetCustomWhitelist(UserDomains.Instance.GetWhitelistUrls());
            UserDomains.Instance.Saved += (sender, args) =>
            {
                try
                {
                    SafeList.SetCustomWhitelist(UserDomains.Instance.GetWhitelistUrls());
                }
                catch (Exception e)
                {
                    Log.Exception(e);
                }
            };
        }

        /// <summary>
        /// Account and device details are reloaded before they are passed on, so the client's
        /// stored status follows the fresh values.
        /// </summary>
        public void UpdateUserState()
        {
            Account.ReloadInstance();
            Details.ReloadInstance();

            _api.SetUserStatus(Account.Instance.IsPaidAndNotExpired, Account.Instance.CanUseAuc, Details.Instance.Id);
        }

        /// <summary>
        /// Acts only when a URL is judged unsafe and a classification is available. Low-trust and
        /// crypto categories become a warning unless their Block flag is set. Every other bad
        /// category sets e.Block and e.Category and raises UrlBlocked. Exceptions are logged rather
        /// than passed back to the filter.
        /// </summary>
        private void EventFilterOnUrlEvent(object sender, UrlEvent e)
        {
            try
            {
                if (e.Url.IsNullOrEmpty())
                {
                    return;
                }

                UrlCacheItem cachedItem;
                if (!UrlIsSafe(e.Url, out cachedItem))
                {
                    // Without a classification there is no category to report, so the event is
                    // left untouched.
                    if (cachedItem == null) return;
                    bool isLowTrust = cachedItem.CategoryEnum == UrlCategory.LowTrust;
                    bool isCrypto = cachedItem.CategoryEnum == UrlCategory.Crypto;
                    if (isLowTrust && !BlockLowTrustSites)
                    {
                        Log.Info(LOG_CAT, "Warning " + e.Url + ", category " + cachedItem.Category + ".");
                        OnUrlWarning(new UrlWarningEventArgs(e.Url, e.Host, e.ProcessId, e.RemotePort, e.RemoteIP.ToString(), cachedItem.CategoryEnum));
                    }
                    else if (isCrypto && !BlockCryptoSites)
                    {
                        Log.Info(LOG_CAT, "Warning " + e.Url + ", category " + cachedItem.Category + ".");
                        OnUrlWarning(new UrlWarningEventArgs(e.Url, e.Host, e.ProcessId, e.RemotePort, e.RemoteIP.ToString(), cachedItem.CategoryEnum));
                    }
                    else
                    {
                        // The verdict is written onto the event object itself, so it travels back
                        // to the code that raised the event. UrlBlocked only informs listeners.
                        e.Block = true;
                        e.Category = cachedItem.Category;
                        Log.Info(LOG_CAT, "Blocked " + e.Url + ", category " + cachedItem.Category + ".");
                        OnUrlBlocked(new UrlBlockedEventArgs(e.Url, e.Host, e.ProcessId, e.RemotePort, e.RemoteIP.ToString(), cachedItem.CategoryEnum));
                    }
                }
            }
            catch (Exception exc)
            {
                Log.Exception(LOG_CAT, exc);
            }

        }

        /// <summary>
        /// The driver is installed only when missing. IsEnabled is set after Start, so a throwing
        /// Start leaves it false.
        /// </summary>
        public void Enable()
        {
            if (!DriverManager.IsDriverInstalled())
            {
                DriverManager.Install();
            }

            _eventFilter.Start();
            IsEnabled = true;
        }

        public void Disable()
        {
            _eventFilter.Stop();
            IsEnabled = false;
        }

        public bool WhitelistUrl(string url, out string validatedUrl, out bool alreadyExists)
        {
            return UserDomains.Instance.AddWhitelistUrl(url, out validatedUrl, out alreadyExists);
        }

        public bool RemoveWhitelistUrl(string url)
        {
            return UserDomains.Instance.RemoveWhitelistUrl(url);
        }

        public bool BlacklistUrl(string url, out string validatedUrl, out bool alreadyExists)
        {
            return UserDomains.Instance.AddBlacklistUrl(url, out validatedUrl, out alreadyExists);
        }

        public bool RemoveBlacklistUrl(string url)
        {
            return UserDomains.Instance.RemoveBlacklistUrl(url);
        }

        /// <summary>
        /// Parses url and makes test requests to the url-block service.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="cachedItem"></param>
        /// <returns></returns>
        public bool UrlIsSafe(string url, out UrlCacheItem cachedItem)
        {
            // cachedItem stays null when SafeList accepts the URL. Otherwise it holds the cached
            // or newly stored classification, with Domain taken from SanitizeUrl.
            cachedItem = null;

            string domain;
            if (SafeList.IsSafe(url, out domain))
            {
                return true;
            }

            // The cache is keyed by the full input URL, so each path on a host is looked up and
            // stored separately. An expired entry falls through to a fresh request whose result
            // replaces it.
            cachedItem = _cache.Get(url);
            if (cachedItem != null && !cachedItem.IsExpired)
            {
                cachedItem.Domain = domain;
                return !IsBadCategory(cachedItem.Category);
            }

            UrlResponse response = null;
            UrlClassification classification;
            try
            {
                if (_verboseLogging)
                    Log.Info(LOG_CAT, "Checking " + url);
                var request = new UrlRequest(url);
                response = _api.ExecuteRequest(request);
                if (_verboseLogging)
                    Log.Info(LOG_CAT, "Result for " + url + ", is " + response?.Data?.Category + ".");
            }
            catch (Exception e)
            {
                if (_verboseLogging)
                    Log.Exception(LOG_CAT, e);
                Console.WriteLine(e);
                // A failed request lets the URL through and stores nothing, so the next visit asks
                // the service again.
                return true;
            }

            // Missing data becomes an empty classification whose null category maps to None.
            // IsBadCategory treats None as safe, and the empty classification is still cached.
            classification = response.Data ?? new UrlClassification();

            try
            {
                if (_verboseLogging)
                    Log.Info(LOG_CAT, "Caching " + url);
                cachedItem = _cache.Insert(url, classification);
                cachedItem.Domain = domain;
            }
            catch (Exception e)
            {
                Log.Exception(LOG_CAT, e);
            }

            return !IsBadCategory(classification.Category);
        }

        public static bool IsBadCategory(string category)
        {
            return IsBadCategory(UrlCategoryHelper.ToCategoryEnum(category));
        }

        /// <summary>
        /// Only None and Default are acceptable. For example, "adult" maps to Adult and is bad,
        /// "default" is fine, and an unrecognised string maps to None and is also fine.
        /// </summary>
        public static bool IsBadCategory(UrlCategory category)
        {
            return category != UrlCategory.None && category != UrlCategory.Default;
        }

        public List<string> GetBlacklist()
        {
            return UserDomains.Instance.GetBlacklistUrls();
        }

        public List<string> GetWhitelist()
        {
            return UserDomains.Instance.GetWhitelistUrls();
        }

        protected virtual void OnUrlBlocked(UrlBlockedEventArgs args)
        {
            UrlBlocked?.Invoke(this, args);
        }

        protected virtual void OnUrlWarning(UrlWarningEventArgs args)
        {
            UrlWarning?.Invoke(this, args);
        }
    }
}
