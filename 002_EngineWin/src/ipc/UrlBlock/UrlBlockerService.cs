/*
 * Exposes the URL blocker over IPC and pushes its events out to subscribed clients. The
 * constructor builds one UrlBlocker, seeds its two block flags from Settings, hooks its blocked
 * and warning events, and registers a brand-named URL protocol in the registry. Calls that change
 * state first pass through the Authenticator and report failure as a UrlBlockerServiceExeption,
 * where null means success. Read calls and RefreshUserStatus skip that check. Blocked and warning
 * events go through the NotificationLimiter before reaching every subscriber added by
 * RegisterForCallbacks, and Enable and Disable tell all subscribers after the blocker changes
 * state.
 */
using System;
using System.Threading.Tasks;
using Branding.Desktop;
using Engine.Win.UrlBlock;
using Microsoft.Win32;
using SharedDesktop;
using Utilizr;
using Utilizr.Diagnostics.Performance;
using Utilizr.FileSystem;
using Utilizr.IPC;
using Utilizr.Loader;
using Utilizr.Logging;
using Utilizr.Serialisation;
using Utilizr.Windows;

namespace Engine.Win.ipc.UrlBlock
{
    public class UrlBlockerService : IUrlBlockerService
    {
        private static string _logCat = "urlblockerservice";
        public const string ADDRESS = "net.pipe://localhost/jdiss/jdiurlblockservice";
        /// <summary>
        /// Handed to the Authenticator in the constructor; IsAuthenticated then gates Enable,
        /// Disable, the four list edits and the two Update methods.
        /// </summary>
        internal const string KEY = "URLBLOCKER_SERVICE_AUTH_KEY_PLACEHOLDER";
        private ServiceCallbackManager<IUrlBlockerServiceCallbacks> _callbackManager;
        private UrlBlocker _urlBlocker;
        private NotificationLimiter _notificationLimiter;
        private Utilizr.IPC.Authenticator<IUrlBlockerServiceCallbacks> _authenticator;
        /// <summary>
        /// Returns true, so Enable and Disable always go on past their check on it.
        /// </summary>
        public static bool WEBSHIELD_ENABLED { get { return true; } }

        public UrlBlockerService()
        {
            _authenticator = new Authenticator<IUrlBlockerServiceCallbacks>(KEY, _logCat, true);

            _callbackManager = new ServiceCallbackManager<IUrlBlockerServiceCallbacks>();

           _urlBlocker = new UrlBlocker();

            // Both flags are read from Settings only once, here; later changes reach the blocker
            // only through UpdateBlockLowTrust and UpdateBlockCrypto.
            _urlBlocker.BlockLowTrustSites = Loadable<Settings>
                .Instance
                .WebshieldBlockLowTrust;

            _urlBlocker.BlockCryptoSites = Loadable<Settings>.Instance
                .WebshieldBlockCrypto;

            // The limiter is created before the handlers are hooked below, so neither handler can
            // run against a null limiter.
            _notificationLimiter = new NotificationLimiter();

            _urlBlocker.UrlBlocked += UrlBlockerOnUrlBlocked;
            _urlBlocker.UrlWarning += UrlBlockerOnUrlWarning;

            // A registry failure is logged and swallowed, so the service still comes up with
            // working blocking and IPC even if the protocol cannot be registered.
            try
            {
                this.AddProtocolRegistryKeys();
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e, nameof(UrlBlockerService));
            }
        }

        /// <summary>
        /// Opens or creates each key in turn and overwrites its values, so running it again leaves
        /// the same layout. For a brand named Brand it builds HKCR\brand with DefaultIcon and
        /// shell\open\command beneath it.
        /// </summary>
        private void AddProtocolRegistryKeys()
        {
            var root = RegistryHelper.GetKeyFromPath(@"HKEY_CLASSES_ROOT", nameof(UrlBlockerService), true);

            // The lowercased brand name becomes the protocol's key name, for example Brand becomes
            // brand.
            var name = Loadable<Config>.Instance.BrandName.ToLowerInvariant();

            var key = root.OpenSubKey(name, true);
            if (key == null)
                key = root.CreateSubKey(name);

            key.SetValue("", Loadable<Config>.Instance.BrandDisplayName + " Protocol");
            
            // Windows treats a class key with an empty "URL Protocol" value as a URL protocol
            // handler.
            key.SetValue("URL Protocol", "");
            
            var defaultIconKey = key.OpenSubKey("DefaultIcon", true);
            if (defaultIconKey == null)
                defaultIconKey = key.CreateSubKey("DefaultIcon");

            // Points at Brand\Brand.exe under the 32-bit Program Files folder; the quotes added
            // next keep a path with spaces as one argument.
            var path = PathHelper.Combine(KnownFolders.GetProgramFilesx86(), Loadable<Config>.Instance.BrandName, Loadable<Config>.Instance.BrandName + ".exe");
            var value = "\"" + path + "\"";
            defaultIconKey.SetValue("", value);

            var shellKey = key.OpenSubKey("shell", true);
            if (shellKey == null)
                shellKey = key.CreateSubKey("shell");

            var openKey = shellKey.OpenSubKey("open", true);
            if (openKey == null)
                openKey = shellKey.CreateSubKey("open");

            var commandKey = openKey.OpenSubKey("command", true);
            if (commandKey == null)
                commandKey = openKey.CreateSubKey("command");

            // For example "C:\Program Files (x86)\Brand\Brand.exe" "%1", so the launched exe
            // receives the whole URL as its first argument.
            commandKey.SetValue("", value + " \"%1\"");
            // Keys are closed from the deepest child back up to the root.
            commandKey.Close();
            openKey.Close();
            shellKey.Close();
            defaultIconKey.Close();
            key.Close();
            root.Close();

        }
        
        /// <summary>
        /// Does no work and completes at once, so a caller learns only that the call went through.
        /// </summary>
        public async Task Ping()
        {
        }

        public async Task<AuthResult> Authenticate(string token, UiPath.CoreIpc.Message message)
        {
            return _authenticator.Authenticate(token, message);
        }

        /// <summary>
        /// A null result means the flag was applied; the only error returned here is the
        /// unauthenticated one.
        /// </summary>
        public async Task<UrlBlockerServiceExeption> UpdateBlockLowTrust(bool blockLowTrust, UiPath.CoreIpc.Message message)
        {
            if (!_authenticator.IsAuthenticated(message))
                return new UrlBlockerServiceExeption("Unauthenticated");

            _urlBlocker.BlockLowTrustSites = blockLowTrust;

            return null;
        }

        public async Task<UrlBlockerServiceExeption> UpdateBlockCrypto(bool blockCrypto, UiPath.CoreIpc.Message message)
        {
            if (!_authenticator.IsAuthenticated(message))
                return new UrlBlockerServiceExeption("Unauthenticated");

            _urlBlocker.BlockCryptoSites = blockCrypto;

            return null;
        }

        /// <summary>
        /// Only events the limiter allows for this URL and process id are forwarded. Any exception
        /// that reaches this handler is logged here rather than thrown back into the UrlBlocker
        /// event that raised it.
        /// </summary>
        private void UrlBlockerOnUrlBlocked(object sender, UrlBlockedEventArgs e)
        {
            try
            {
                if (_notificationLimiter.CanNotify(e.Url, e.ProcessId))
                {
                    // Wrapper makes each callback block until the client's call finishes.
                    _callbackManager.InvokeAll(cb => cb.Wrapper().NotifyUrlBlocked(e));
                }
            }
            catch (Exception ex)
            {
                Log.Exception(_logCat, ex, nameof(UrlBlockerOnUrlBlocked));
            }
        }

        /// <summary>
        /// Same path as the blocked handler, but it sends NotifyUrlWarning to subscribers.
        /// </summary>
        private void UrlBlockerOnUrlWarning(object sender, UrlWarningEventArgs e)
        {
            try
            {
                if (_notificationLimiter.CanNotify(e.Url, e.ProcessId))
                {
                    _callbackManager.InvokeAll(cb => cb.Wrapper().NotifyUrlWarning(e));  
                }
            }
            catch (Exception ex)
            {
                Log.Exception(_logCat, ex, nameof(UrlBlockerOnUrlWarning));
            }
        }

        /// <summary>
        /// Adds the caller from the message with no authentication check, so any client can receive
        /// notifications.
        /// </summary>
        public async Task RegisterForCallbacks(UiPath.CoreIpc.Message message)
        {
            _callbackManager.AddSubscriber(message);
        }
        
        /// <summary>
        /// The auth check comes before the try, so an unauthenticated call never touches the
        /// blocker.
        /// </summary>
        public async Task<UrlBlockerServiceExeption> Enable(UiPath.CoreIpc.Message message)
        {
            if (!_authenticator.IsAuthenticated(message))
                return new UrlBlockerServiceExeption("Unauthenticated");

            try
            {
                if (!WEBSHIELD_ENABLED)
                    return null;

                _urlBlocker.Enable();
                // Subscribers are told only after Enable returns without throwing; if it throws,
                // no event is sent and the exception message goes back to the caller.
                _callbackManager.InvokeAll(p => p.Wrapper().RaiseEnabledEvent());
                return null;
            }
            catch (Exception ex)
            {
                Log.Exception(_logCat, ex, nameof(Enable));
                return new UrlBlockerServiceExeption(ex.Message);
            }
        }

        public async Task<UrlBlockerServiceExeption> Disable(UiPath.CoreIpc.Message message)
        {
            if (!_authenticator.IsAuthenticated(message))
                return new UrlBlockerServiceExeption("Unauthenticated");

            try
            {
                if (!WEBSHIELD_ENABLED)
                    return null;
                
                _urlBlocker.Disable();
                // As in Enable, the disabled event is sent only after Disable succeeds.
                _callbackManager.InvokeAll(p => p.Wrapper().RaiseDisabledEvent());
                return null;
            }
            catch (Exception ex)
            {
                Log.Exception(_logCat, ex, nameof(Disable));
                return new UrlBlockerServiceExeption(ex.Message);
            }
        }

        /// <summary>
        /// Has no authentication check. On failure IsEnabled stays false and Error carries the
        /// exception message, so callers must look at Error before trusting IsEnabled.
        /// </summary>
        public async Task<GetStateResult> GetState(UiPath.CoreIpc.Message message)
        {
            var retVal = new GetStateResult();
            
            try
            {
                retVal.IsEnabled = _urlBlocker.IsEnabled;
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e, nameof(GetState));
                retVal.Error = new UrlBlockerServiceExeption(e.Message);
            }

            return retVal;
        }

        /// <summary>
        /// Has no authentication check; Urls comes straight from the blocker, or stays null with
        /// Error set.
        /// </summary>
        public async Task<GetListResult> GetWhitelist(UiPath.CoreIpc.Message message)
        {
            var retVal = new GetListResult();
            
            try
            {
                retVal.Urls = _urlBlocker.GetWhitelist();
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e, nameof(GetWhitelist));
                retVal.Error = new UrlBlockerServiceExeption(e.Message);
            }

            return retVal;
        }

        public async Task<GetListResult> GetBlacklist(UiPath.CoreIpc.Message message)
        {
            var retVal = new GetListResult();

            try
            {
                retVal.Urls = _urlBlocker.GetBlacklist();
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e, nameof(GetBlacklist));
                retVal.Error = new UrlBlockerServiceExeption(e.Message);
            }

            return retVal;
        }

        /// <summary>
        /// Unauthenticated calls get a result with ChangeApplied and AlreadyExists false and only
        /// Error set.
        /// </summary>
        public async Task<UserDomainsModificationResult> WhitelistUrl(string url, UiPath.CoreIpc.Message message)
        {
            if (!_authenticator.IsAuthenticated(message))
            {
                return new UserDomainsModificationResult { Error = new UrlBlockerServiceExeption("Unauthenticated") };
            }

            var retVal = new UserDomainsModificationResult();

            try
            {
                // The out values are copied only when the call returns; if it throws,
                // ModifiedDomain stays null.
                retVal.ChangeApplied = _urlBlocker.WhitelistUrl(url, out var modifiedDomain, out var alreadyExists);
                retVal.ModifiedDomain = modifiedDomain;
                retVal.AlreadyExists = alreadyExists;
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e, nameof(WhitelistUrl));
                retVal.Error = new UrlBlockerServiceExeption(e.Message);
            }

            return retVal;
        }

        /// <summary>
        /// Only ChangeApplied is filled, so ModifiedDomain stays null and AlreadyExists false on
        /// removals.
        /// </summary>
        public async Task<UserDomainsModificationResult> RemoveWhitelistUrl(string url, UiPath.CoreIpc.Message message)
        {
            if (!_authenticator.IsAuthenticated(message))
            {
                return new UserDomainsModificationResult { Error = new UrlBlockerServiceExeption("Unauthenticated") };
            }

            var retVal = new UserDomainsModificationResult();
            
            try
            {
                retVal.ChangeApplied = _urlBlocker.RemoveWhitelistUrl(url);
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e, nameof(RemoveWhitelistUrl));
                retVal.Error = new UrlBlockerServiceExeption(e.Message);
            }

            return retVal;
        }

        /// <summary>
        /// Same flow as WhitelistUrl, but it adds to the blacklist.
        /// </summary>
        public async Task<UserDomainsModificationResult> BlacklistUrl(string url, UiPath.CoreIpc.Message message)
        {
            if (!_authenticator.IsAuthenticated(message))
            {
                return new UserDomainsModificationResult { Error = new UrlBlockerServiceExeption("Unauthenticated") };
            }

            var retVal = new UserDomainsModificationResult();

            try
            {
                retVal.ChangeApplied = _urlBlocker.BlacklistUrl(url, out var modifiedDomain, out var alreadyExists);
                retVal.ModifiedDomain = modifiedDomain;
                retVal.AlreadyExists = alreadyExists;
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e, nameof(BlacklistUrl));
                retVal.Error = new UrlBlockerServiceExeption(e.Message);
            }

            return retVal;
        }

        /// <summary>
        /// Like RemoveWhitelistUrl, this fills only ChangeApplied.
        /// </summary>
        public async Task<UserDomainsModificationResult> RemoveBlacklistUrl(string url, UiPath.CoreIpc.Message message)
        {
            if (!_authenticator.IsAuthenticated(message))
            {
                return new UserDomainsModificationResult { Error = new UrlBlockerServiceExeption("Unauthenticated") };
            }

            var retVal = new UserDomainsModificationResult();

            try
            {
                retVal.ChangeApplied = _urlBlocker.RemoveBlacklistUrl(url);
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e, nameof(RemoveBlacklistUrl));
                retVal.Error = new UrlBlockerServiceExeption(e.Message);
            }

            return retVal;
        }

        /// <summary>
        /// Has no authentication check, and the caller gets no result either way, since failures
        /// are only logged.
        /// </summary>
        public async Task RefreshUserStatus(UiPath.CoreIpc.Message message)
        {
            try
            {
                _urlBlocker.UpdateUserState();
            }
            catch (Exception e)
            {
                Log.Exception(_logCat, e, nameof(RefreshUserStatus));
            }
        }
    }
}
