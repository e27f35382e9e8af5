/*
 * Decides whether a URL can skip the remote classification lookup. IsSafe first sanitizes the
 * input through WebshieldSettingHelper.SanitizeUrl. It then tries, in turn, local and private
 * network addresses, a fixed list of exact hosts, TopSites, a list of domain suffixes and finally
 * a user whitelist, and returns at the first match. The user whitelist is the only state that
 * changes: SetCustomWhitelist replaces it and IsSafe reads it, both under CUSTOM_LOCK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Engine.Win.UrlBlock
{
    internal class SafeList
    {
        /// <summary>
        /// Exact-match entries are written in lowercase because IsSafe only looks them up with the
        /// lowercased URL or domain that SanitizeUrl produces.
        /// </summary>
        private static Dictionary<string, bool> _safeList = new Dictionary<string, bool>()
        {
            { "apple.com", true },
            { "www.apple.com", true },
            { "appleid.apple.com", true },
            { "support.apple.com", true },
            { "www.google.com", true },
            { "accounts.google.com", true },
            { "drive.google.com", true },
            { "www.google-analytics.com", true },
            { "support.google.com", true },
            { "play.google.com", true },
            { "secure.google.com", true },
            { "security.google.com", true },
            { "passwords.google.com", true },
            { "sites.google.com", true },
            { "adwords.google.com", true },
            { "chrome.google.com", true },
            { "chromewebstore.google.com", true },
            { "apis.google.com", true },
            { "fonts.googleapis.com", true },
            { "ssl.gstatic.com", true },
            { "www.gstatic.com", true },
            { "gmail.com", true },
            { "mail.google.com", true },
            { "waze.google.com", true },
            { "www.waze.com", true },
            { "storage.googleapis.com", true },
            { "microsoft.com", true },
            { "www.microsoft.com", true },
            { "account.live.com", true },
            { "account.microsoft.com", true },
            { "microsoftonline.com", true },
            { "mydigitallife.info", true },
            { "www.mydigitallife.info", true },
            { "www.mydigitallife.com", true },
            { "www.nationalfuel.it", true },
            { "nationalfuel.it", true },
            { "ualastmile.com", true },
            { "ipv4.download.thinkbroadband.com", true },
            { "ipv6.download.thinkbroadband.com", true },
            { "www.goal.com", true },
            { "goal.com", true },
            { "www.paypal.com", true },
            { "paypal.com", true },
            { "www.mcafee.com", true },
            { "easyupdate.mcafee.com", true },
            { "secure.eset.com", true },
            { "eset.com", true },
            { "update.eset.com", true },
            { "nod32expire.com", true },
            { "203.0.113.8", true },
            { "www.alzform.com", true },
            { "alzform.com", true },
            { "www.cpwebmail.com", true },
            { "cpwebmail.com", true },
            { "www.securityspace.com", true },
            { "securityspace.com", true },
            { "www.virusbuster.hu", true },
            { "virusbuster.hu", true },
            { "virusadvice.com", true },
            { "www.virusadvice.com", true },
        };

        /// <summary>
        /// Suffix rules: the leading dot is trimmed before comparing, so ".gstatic.com" matches
        /// "gstatic.com" and "fonts.gstatic.com" but not "othergstatic.com". An entry without a dot
        /// is treated the same way.
        /// </summary>
        private static string[] _wildcards = new string[]
        {
            "amazonaws.com",
            ".google.com",
            ".googleapis.com",
            ".gstatic.com",
            ".gstaticcnapps.cn",
            ".googleusercontent.com",
            ".gvt1.com",
            ".ting.com",
            ".client-api.arubanetworks.com",
            ".gvt1.com",
            ".gvt2.com",
            ".gvt3.com",
            ".app.goo.gl",
            ".gvt1.com",
            ".google.cn"
        };

        /// <summary>
        /// User-chosen URLs and domains, lowercased on entry so they compare against SanitizeUrl
        /// output. UrlBlocker refills this from UserDomains each time that list is saved.
        /// </summary>
        private static Dictionary<string, bool> _customWhitelist = new Dictionary<string, bool>();
        /// <summary>
        /// Guards _customWhitelist so a lookup in IsSafe never sees it between the Clear and the
        /// refill.
        /// </summary>
        private static object CUSTOM_LOCK = new object();

        internal static void SetCustomWhitelist(IEnumerable<string> whitelist)
        {
            lock (CUSTOM_LOCK)
            {
                // Clearing first makes each call a full replacement, so removed URLs stop
                // matching. Duplicate entries collapse into one key through the indexer.
                _customWhitelist.Clear();

                foreach (var url in whitelist)
                {
                    _customWhitelist[url.ToLowerInvariant()] = false;
                }
            }
        }

        /// <summary>
        /// Returns true for hosts that are never sent for classification: the unspecified IPv4
        /// address, private IPv4 ranges, the listed IPv6 prefixes, link-local IPv6, names without a
        /// dot and the URL block server's own host. The host may still carry a port, as
        /// SanitizeUrl's domain does.
        /// </summary>
        internal static bool IsWhitelistedNetworkAddr(string host)
        {
            if (host == "0.0.0.0")
            {
                return true;
            }

            // The colon count tells "host:port" (one colon) apart from IPv6 literals (two or
            // more), whose tail must not be cut off as if it were a port.
            var numColons = host.Count(i => i == ':');

            var checkHost = host;
            if (numColons == 1)
            {
                checkHost = host.Substring(0, host.IndexOf(':'));
            }

            IPAddress parsedAddr;
            // Parsing first stops names such as "10.example.org" from matching the "10." prefix,
            // because only literal addresses reach the prefix test.
            if (IPAddress.TryParse(checkHost, out parsedAddr))
            {
                foreach (var prefix in whitelistedAddrPrefixes)
                {
                    if (host.StartsWith(prefix))
                    {
                        return true;
                    }
                }
            }

            if (numColons > 1) //Probably an IPv6 address
            {
                foreach (var prefix in whitelistedIpv6Prefixes)
                {
                    // A leading '[' from URL-style literals such as "[::1]:443" is trimmed so the
                    // prefix test sees the address itself.
                    if (host.TrimStart('[').StartsWith(prefix))
                    {
                        return true;
                    }
                }
            }

            if (host.TrimStart('[').StartsWith("fe80::"))
            {
                return true; //IPv6 link layer addresses. Effectively the same as 169.254.x.x
            }

            //Ignore all local network hosts
            //Whitelist the host name for the url block server
            if (numColons < 2)
            {
                // With fewer than two colons the host is a name or an IPv4 literal. A dotless name
                // such as "intranet" or "nas:5000" passes. The server check uses checkHost so that
                // a port does not prevent the match.
                if (!host.Contains(".") || checkHost == "urlblock.example" || checkHost.EndsWith(".urlblock.example"))
                {
                    return true;
                }
            }

            return false;
        }


        internal static bool IsSafe(string intputUrl, out string domain)
        {
            string sanitizedUrl;
            WebshieldSettingHelper.SanitizeUrl(intputUrl, out sanitizedUrl, out domain);

            if (IsWhitelistedNetworkAddr(domain))
            {
                return true;
            }

            if (_safeList.ContainsKey(sanitizedUrl))
            {
                return true;
            }

            if (_safeList.ContainsKey(domain))
            {
                return true;
            }

            if (TopSites.IsTopSite(domain))
            {
                return true;
            }

            foreach (var wildcard in _wildcards)
            {
                if (domain == wildcard.TrimStart('.') || domain.EndsWith("." + wildcard.TrimStart('.')))
                {
                    return true;
                }
            }

            // Checked last and under the lock, since SetCustomWhitelist may be rebuilding the
            // dictionary on another call at the same moment.
            lock (CUSTOM_LOCK)
            {
                if (_customWhitelist.ContainsKey(sanitizedUrl))
                {
                    return true;
                }

                if (_customWhitelist.ContainsKey(domain))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Matched as text prefixes, and only for hosts that parse as IP addresses. The sixteen
        /// "172.x." entries cover 172.16 through 172.31.
        /// </summary>
        private static string[] whitelistedAddrPrefixes = new string[]
        {
            "172.16.",
            "172.17.",
            "172.18.",
            "172.19.",
            "172.20.",
            "172.21.",
            "172.22.",
            "172.23.",
            "172.24.",
            "172.25.",
            "172.26.",
            "172.27.",
            "172.28.",
            "172.29.",
            "172.30.",
            "172.31.",
            "10.",
            "192.168.",
        };

        /// <summary>
        /// Applied only to hosts with two or more colons, after any leading '[' is removed.
        /// </summary>
        private static string[] whitelistedIpv6Prefixes = new string[]
        {
            "::1",
            "2001:db8:"
        };
    }
}
