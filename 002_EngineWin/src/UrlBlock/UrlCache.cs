/*
 * Keeps URL classifications in memory for lookup and mirrors them to a persistent store named
 * "UrlCache". The constructor copies stored entries into memory and starts a background thread.
 * Insert updates memory at once and queues the write, which that thread performs later. Items
 * record their creation time; IsExpired reports age, but this class never removes anything.
 */
using System;
using System.Collections.Generic;
using Utilizr.Collections;
using Utilizr.Async;
using Utilizr.Conversion;
using Utilizr.Info;
using Utilizr.Logging;
using Engine.Win.UrlBlock.UrlApi.Requests;
using SharedDesktop.Model;

namespace Engine.Win.UrlBlock
{
    [Serializable]
    public class UrlCacheItem
    {
        /// <summary>
        /// In seconds: 60 × 60 × 24 = 86400.
        /// </summary>
        private const int TTL = 60 * 60 * 24; // 1 day

        [Newtonsoft.Json.JsonIgnore]
        public UrlCategory CategoryEnum { get { return UrlCategoryHelper.ToCategoryEnum(Category); } }
        public string Category { get; set; }
        public int Timestamp { get; set; }
        public string Domain { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public bool IsExpired
        {
            get
            {
                // Example: an item stored at 1000 and read at 87401 is 86401 seconds old, which is
                // more than 86400, so it is expired. At exactly 86400 seconds old it still counts
                // as valid.
                return ((DateTime.UtcNow.ToUnixTimestamp() - Timestamp) > TTL);
            }
        }
    }

    public class UrlCache
    {
        class InsertQueueItem
        {
            public string url;
            public UrlCacheItem item;
        }

        private PersistentDictionary<UrlCacheItem> _cache;
        private Dictionary<string, UrlCacheItem> _memCache;
        BlockingQueue<InsertQueueItem> _insertQueue;

        public UrlCache()
        {
            _insertQueue = new BlockingQueue<InsertQueueItem>();
            _memCache = new Dictionary<string, UrlCacheItem>();
            _cache = new PersistentDictionary<UrlCacheItem>("UrlCache");
            foreach (var kvp in _cache)
            {
                _memCache[kvp.Key] = kvp.Value;
            }
            AsyncHelper.BeginExecute(InsertThread);
        }

        void InsertThread()
        {
            while (true)
            {
                // A null dequeue waits one second before polling again. A failed write is logged
                // and the loop carries on with later entries.
                InsertQueueItem item = _insertQueue.Dequeue();
                if (item == null)
                {
                    System.Threading.Thread.Sleep(1000);
                }
                else
                {
                    try
                    {
                        _cache.Add(item.url, item.item);
                    }
                    catch (Exception e)
                    {
                        Log.Exception("url_cache", e);
                    }
                }
            }
        }

        public UrlCacheItem Get(string url)
        {
            UrlCacheItem item;
            _memCache.TryGetValue(url, out item);
            return item;
        }

        public void Insert(string url, UrlCacheItem item)
        {
            _memCache[url] = item;
            _insertQueue.Enqueue(new InsertQueueItem { url = url, item = item });
        }

        public UrlCacheItem Insert(string url, UrlClassification classification)
        {
            UrlCacheItem item = new UrlCacheItem() { Category = classification.Category, Timestamp = DateTime.UtcNow.ToUnixTimestamp() };
            Insert(url, item);
            return item;
        }
    }
}
