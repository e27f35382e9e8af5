/*
 * Keeps the names of one-time analytics events marked done and saves them as JSON to a fixed file
 * in the app data directory through the Loadable base. Setting and checking use the same lock.
 */
using System.Collections.Generic;
using System.IO;
using CyleRia.Windows;
using Utilizr;
using Utilizr.Info;
using CyleRia.ServiceTools;
using Newtonsoft.Json;

namespace Engine.Win
{
    public class AnalyticsState : Loadable<AnalyticsState>
    {
        /// <summary>
        /// The attribute makes Newtonsoft serialize this property even though it is private.
        /// </summary>
        [JsonProperty]
        Dictionary<string, bool> CompletedOneTimeAnalytics { get; set; } = new Dictionary<string, bool>();

        public void SetOneTimeAnalyticDone(string name)
        {
            lock (LOCK)
            {
                CompletedOneTimeAnalytics[name] = true;
            }
        }

        public bool IsOneTimeAnalyticComplete(string name)
        {
            lock (LOCK)
            {
                // Only the key's presence counts, so the stored value is ignored.
                return CompletedOneTimeAnalytics.ContainsKey(name);
            }
        }

        #region Loadable overrides

        /// <summary>
        /// Serialized text passes through unchanged in both directions.
        /// </summary>
        protected override string CustomDeserializeStep(string source)
        {
            return source;
        }

        protected override string CustomSerializeStep(string source)
        {
            return source;
        }

        protected override string getLoadPath()
        {
            return Path.Combine(AppInfo.DataDirectory, "analyticsState.json");
        }

        #endregion

        private object LOCK = new object();
    }
}
