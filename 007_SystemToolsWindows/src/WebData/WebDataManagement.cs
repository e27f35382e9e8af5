using System;
using System.Collections.Generic;
using System.Linq;
using Utilizr.Logging;

namespace SystemToolsWindows.WebData
{
    public class WebDataManagement
    {
        #region Fields

        private readonly List<Implementation.AbstractWebData> _allBrowsers;
        private static WebDataManagement _instance;

        #endregion

        #region Properties

        public static string LogCat => ResourceStrings.B();
        /// <summary>
        /// The filter is lazy, so IsInstalled() runs again for each browser every time this
        /// sequence is enumerated.
        /// </summary>
        public IEnumerable<Implementation.AbstractWebData> Browsers => _allBrowsers.Where(p => p.IsInstalled());

        #endregion

        #region Methods

        /// <summary>
        /// Only the first call builds the instance, so the userSID of that call is kept for the
        /// life of the process and the userSID of every later call is ignored.
        /// </summary>
        public static WebDataManagement Create(string userSID)
        {
            if (_instance == null)
            {
                _instance = new WebDataManagement(userSID);
            }
            return _instance;
        }

        private WebDataManagement(string userSID)
        {
            _allBrowsers = new List<Implementation.AbstractWebData>()
            {
                new Implementation.InternetExplorerData(userSID),
                new Implementation.FirefoxData(userSID),
                new Implementation.ChromeData(userSID),
                new Implementation.OperaData(userSID),
                new Implementation.SafariData(userSID),
                new Implementation.EdgeData(userSID),
            };
        }

        /// <summary>
        /// Cleans the *entire* history of the given <paramref name="browser"/>.
        /// </summary>
        /// <param name="browser">The browser to clean history of.</param>
        /// <returns>True if successful, false if there was a problem.</returns>
        public bool CleanHistory(Implementation.AbstractWebData browser)
        {
            try
            {
                browser.ClearHistory();
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including one from a null browser, is logged and reported as
                // false instead of propagating.
                Log.Exception(LogCat, ex, ResourceStrings.b());
            }
            return false;
        }

        /// <summary>
        /// Cleans the *entire* history of all the given <paramref name="browsers"/>.
        /// </summary>
        /// <param name="browsers">The browsers to clean history of.</param>
        /// <returns>True if successful, false if there was a problem.</returns>
        public bool CleanHistory(IEnumerable<Implementation.AbstractWebData> browsers)
        {
            bool returnValue = true;
            foreach (var browser in browsers)
            {
                // The non-short-circuiting &= still cleans every browser after one fails. For
                // example, with three browsers where the second throws, all three run and the
                // result is false. An empty sequence gives true.
                returnValue &= CleanHistory(browser);
            }
            return returnValue;
        }

        /// <summary>
        /// Cleans the cookies of the given <paramref name="browser"/>.
        /// </summary>
        /// <param name="browser">The browser to clean cookies of.</param>
        /// <returns>True if successful, false if there was a problem.</returns>
        public bool CleanCookies(Implementation.AbstractWebData browser)
        {
            try
            {
                browser.ClearCookies();
                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, ResourceStrings.b());
            }
            return false;
        }

        /// <summary>
        /// Cleans the cookies of all the given <paramref name="browsers"/>.
        /// </summary>
        /// <param name="browsers">The browsers to clean cookies of.</param>
        /// <returns>True if successful, false if there was a problem.</returns>
        public bool CleanCookies(IEnumerable<Implementation.AbstractWebData> browsers)
        {
            bool returnValue = true;
            foreach (var browser in browsers)
            {
                // As with history, every browser is attempted; one failure makes the result false
                // without stopping the rest.
                returnValue &= CleanCookies(browser);
            }
            return returnValue;
        }

        #endregion
    }
}
