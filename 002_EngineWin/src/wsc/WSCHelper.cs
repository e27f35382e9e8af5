/*
 * Serialises access to one OS-specific security-center helper chosen once in the static
 * constructor: XP or lower, RS5 or higher, or the Vista-plus implementation in between. Install,
 * Uninstall and SetProductState run under the public LOCK and log any exception instead of
 * throwing it. The update suspension calls forward without taking the lock, and ListProducts
 * queries Scapi for the registered security providers.
 */
using System;
using SCAPISharp;
using Utilizr.Async;
using Utilizr.Info;
using Utilizr.Logging;

namespace Engine.Win.wsc
{
    public static class WSCHelper
    {
        public const bool ENABLE_PPL = true;
        private static IWSCHelper _helper;
        public static object LOCK = new object();
        private static Scapi _scapi;

        static WSCHelper()
        {
            lock (LOCK)
            {
                if (_helper != null)
                    return;
                _scapi = new Scapi();
                if (Platform.IsXPOrLower)
                    _helper = new XPWSCHelper();
                else if (Platform.IsRS5OrHigher)
                    _helper = new RS5PlusWSCHelper();
                else
                    _helper = new VistaPlusWSCHelper();
            }
        }

        public static void Install()
        {
            lock (LOCK)
            {
                try
                {
                    Log.Info("Installing WSCHelper");
                    // Called with no argument, so the helper's default initial state applies.
                    _helper.Install();
                }
                catch (Exception ex)
                {
                    Log.Exception("WSCHelper", ex, "Install");
                }
            }
        }

        public static void Uninstall()
        {
            lock (LOCK)
            {
                try
                {
                    _helper.Uninstall();
                }
                catch (Exception ex)
                {
                    Log.Exception("WSCHelper", ex, "Uninstall");
                }
            }
        }

        public static void SetProductState(WscHelperState state, bool upToDate)
        {
            lock (LOCK)
            {
                // On XP or lower, Expired is sent as Off.
                if (state == WscHelperState.Expired && Platform.OSVersion <= OSVersion.XP)
                    state = WscHelperState.Off;
                try
                {
                    var count = 0;
                    // The eleventh failure brings count to 11, which rethrows to the outer catch,
                    // so there are up to eleven attempts separated by 100 ms sleeps.
                    while (true)
                    {
                        count++;
                        try
                        {
                            _helper.SetProductState(state, upToDate);
                            Log.Info("WSCHelper", $"Set prouct state to {state} and {upToDate}");
                            break;
                        }
                        catch (Exception ex)
                        {
                            Log.Exception(LoggingLevel.High, "WSCHelper", ex, "SetProductState");
                            if (count > 10)
                                throw;
                            Sleeper.Sleep(100);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception("WSCHelper", ex, "SetProductState");
                }
            }
        }

        public static void StopForUpdates()
        {
            _helper.SuspendForUpdates();
        }

        public static void ResumeForUpdates()
        {
            _helper.ResumeFromUpdates();
        }

        public static WscProduct[] ListProducts()
        {
            // Reads from Scapi, independent of which helper was chosen.
            return _scapi.GetSecurityProviders();
        }
    }
}
