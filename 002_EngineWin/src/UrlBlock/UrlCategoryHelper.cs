/*
 * Maps the category strings returned by the classification service onto UrlCategory values and
 * gives each value a translatable display name. The static constructor fills the lookup table
 * once. ToCategoryEnum reads that table, and RequestHeader joins its keys into a comma-separated
 * string built on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utilizr;
using GetText;
using SharedDesktop.Model;

namespace Engine.Win.UrlBlock
{
    public static class UrlCategoryHelper
    {
        private static readonly Dictionary<string, UrlCategory> _lookup;
        private static string _requestHeader;

        public static string RequestHeader
        {
            get
            {
                // The string is built once and reused. The table is not changed after the static
                // constructor, so the cached string stays accurate.
                if (string.IsNullOrEmpty(_requestHeader))
                {
                    _requestHeader = String.Join(",", _lookup.Keys.ToArray());
                }
                return _requestHeader;
            }
        }

        static UrlCategoryHelper()
        {
            _lookup = new Dictionary<string, UrlCategory>();

            _lookup["adult"] = UrlCategory.Adult;
            _lookup["gambling"] = UrlCategory.Gambling;
            _lookup["proxy/aon"] = UrlCategory.Proxies;
            _lookup["hate_speech"] = UrlCategory.HateSpeech;
            _lookup["movies"] = UrlCategory.Movies;
            _lookup["low_trust"] = UrlCategory.LowTrust;
            _lookup["default"] = UrlCategory.Default;
            _lookup["crypto"] = UrlCategory.Crypto;
            _lookup["files"] = UrlCategory.FileSharing;
        }

        public static UrlCategory ToCategoryEnum(string category)
        {
            // Null, empty and any string not in the table all map to None. Matching is
            // case-sensitive, so "Adult" also gives None.
            if (String.IsNullOrEmpty(category))
            {
                return UrlCategory.None;
            }

            try
            {
                return _lookup[category];
            }
            catch (KeyNotFoundException)
            {
                return UrlCategory.None;
            }
        }

        /// <summary>
        /// An extension method for display text. Default is shown as a safe site, and None or any
        /// unlisted value falls back to "Unknown".
        /// </summary>
        public static GetText.ITranslatable ToFriendly(this UrlCategory category)
        {
            switch (category)
            {
                case UrlCategory.Adult:
                    return L._i("Adult Content");
                case UrlCategory.Gambling:
                    return L._i("Gambling");
                case UrlCategory.Proxies:
                    return L._i("Proxy Sites");
                case UrlCategory.HateSpeech:
                    return L._i("Hate Speech");
                case UrlCategory.Movies:
                    return L._i("Movies and Entertainment");
                case UrlCategory.LowTrust:
                    return L._i("Low Trust Sites");
                case UrlCategory.Default:
                    return L._i("Safe Site");
                case UrlCategory.Crypto:
                    return L._i("Crypto Sites");
                case UrlCategory.FileSharing:
                    return L._i("File Sharing Sites");
                default:
                    return L._i("Unknown");
            }
        }
    }
}
