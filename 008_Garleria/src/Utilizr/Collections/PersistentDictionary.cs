using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Utilizr.Info;
using Utilizr.Logging;

namespace Utilizr.Collections
{
    /// <summary>
    /// Backed by an append-only JSON-lines file: each Add writes one line, and loading replays them
    /// so later lines for a key win.
    /// </summary>
    public class PersistentDictionary<TValue> : IEnumerable<KeyValuePair<string, TValue>>
    {
        private readonly Dictionary<string, TValue> _items;
        private readonly string _path;

        public PersistentDictionary(string name)
            : this(name, true)
        {
        }

        public PersistentDictionary(string name, bool caseSensitiveKeys)
        {
            _items = new Dictionary<string, TValue>(caseSensitiveKeys ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase);
            _path = Path.Combine(AppInfo.DataDirectory, name + ".jsonl");
            if (!File.Exists(_path))
                return;

            foreach (var line in File.ReadAllLines(_path))
            {
                try
                {
                    var kvp = JsonConvert.DeserializeObject<KeyValuePair<string, TValue>>(line);
                    // Lines that yield no key are skipped.
                    if (kvp.Key != null)
                        _items[kvp.Key] = kvp.Value;
                }
                catch (JsonException ex)
                {
                    // A malformed line is logged and skipped instead of aborting the load; IO
                    // errors still propagate.
                    Log.Exception(LoggingLevel.Warning, ex, "Skipped a bad line in {0}", _path);
                }
            }
        }

        public void Add(string key, TValue value)
        {
            // Serialized outside the lock; only the file write and the map update are serialized.
            var line = JsonConvert.SerializeObject(new KeyValuePair<string, TValue>(key, value)) + Environment.NewLine;
            lock (_items)
            {
                // The file is written before the map, so a failed write leaves memory unchanged.
                File.AppendAllText(_path, line);
                _items[key] = value;
            }
        }

        public bool ContainsKey(string key)
        {
            lock (_items)
            {
                return _items.ContainsKey(key);
            }
        }

        public IEnumerator<KeyValuePair<string, TValue>> GetEnumerator()
        {
            lock (_items)
            {
                // Enumerates a snapshot, so callers can iterate while other threads Add.
                return new List<KeyValuePair<string, TValue>>(_items).GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
