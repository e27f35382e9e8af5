/*
 * EnableWebshield resolves the user's mode, and SanitizeUrl reduces a URL to the lowercase forms
 * that SafeList compares.
 */
using System;
using Utilizr;

namespace Engine.Win.UrlBlock
{
    public static class WebshieldSettingHelper
    {
        public static bool EnableWebshield
        {
            get
            {
                var userMode = SharedDesktop.Settings.Instance.WebshieldUserMode;

                // On forces it on, Default defers to the install option, and any other mode turns
                // it off.
                return (userMode == SharedDesktop.WebshieldUserMode.On || (userMode == SharedDesktop.WebshieldUserMode.Default && InstallOptions.Instance.DefaultWebshieldEnable));
            }
        }

        public static void SanitizeUrl(string url, out string sanitizedUrl, out string sanitizedDomain)
        {
            url = url.ToLowerInvariant();

            if (url.StartsWith("http://")) url = url.Substring(7);
            else if (url.StartsWith("https://")) url = url.Substring(8);
            if (url.StartsWith("www.")) url = url.Substring(4);

            string domain = url;
            var index = url.IndexOf('/');
            if (index <= 0)
            {
                index = url.IndexOf('?');
            }

            if (index > 0)
            {
                domain = url.Substring(0, index);
            }

            sanitizedUrl = url.TrimEnd('/');
            sanitizedDomain = domain.TrimEnd('/');
        }
    }
}
