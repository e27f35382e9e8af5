/*
 * Hosts the main app service on a named pipe. It lets authenticated callers write browser
 * extension registry entries and clients register for callbacks, and it drives software updates.
 * The constructor wires every UpdateManager event to a handler that fans the event out to all
 * registered subscribers, then starts the update timer and launches a one-off registry cleanup in
 * the background. The two Allow handlers combine subscriber answers with a logical AND, so any
 * subscriber can veto. Locale and account changes are applied in-process when clients ask.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using GetText;
using Microsoft.Win32;
using SharedDesktop.SoftwareUpdate;
using CyleRia.User;
using SystemToolsWindows.WebData.Implementation;
using UiPath.CoreIpc;
using Utilizr;
using Utilizr.Async;
using Utilizr.Info;
using Utilizr.IPC;
using Utilizr.Logging;
using Utilizr.Windows;

namespace Engine.Win.ipc.SSApp
{
    public class SSAppService : ISSAppService, IDuplexService, IAuthenticatedService
    {
        /// <summary>
        /// Pipe address that clients connect to for this service.
        /// </summary>
        public const string ADDRESS = "net.pipe://localhost/jdiss/ssappservice";

        public static string LogCat => ho.td.GG();

        /// <summary>
        /// Holds the clients added by RegisterForCallbacks; every update event and the logs-flushed
        /// notice go to each of them through InvokeAll.
        /// </summary>
        private readonly ServiceCallbackManager<ISSAppServiceCallbacks> _callbackManager;
        private readonly UpdateManager _updateManager;
        /// <summary>
        /// Gate for the registry-writing calls: a message that has not passed Authenticate makes
        /// them return without doing anything.
        /// </summary>
        private Authenticator<ISSAppServiceCallbacks> _authenticator;

        private const string KEY = "KEY_PLACEHOLDER";

        public SSAppService()
        {
            _authenticator = new Authenticator<ISSAppServiceCallbacks>(ho.td.Gg(), LogCat, true);

            _callbackManager = new ServiceCallbackManager<ISSAppServiceCallbacks>();

            _updateManager = new UpdateManager(new Update.WinUpdateHandler(), Engine.Win.SSApp.Version, false);
            _updateManager.AllowCheckForUpdate += _updateManager_AllowCheckForUpdate;
            _updateManager.CheckingForUpdates += _updateManager_CheckingForUpdates;
            _updateManager.UpdatesFound += _updateManager_UpdatesFound;
            _updateManager.NoUpdateRequired += _updateManager_NoUpdateRequired;
            _updateManager.AllowUpdate += _updateManager_AllowUpdate;
            _updateManager.ApplyingUpdate += _updateManager_ApplyingUpdate;
            _updateManager.UpdateStatusChanged += _updateManager_UpdateStatusChanged;
            _updateManager.UpdateFailed += _updateManager_UpdateFailed;
            _updateManager.UpdatedSuccessfully += _updateManager_UpdatedSuccessfully;
            // The timer starts only after every handler is attached, so the first timed check
            // already reaches subscribers instead of raising events nobody listens to.
            _updateManager.StartTimer();

            // Runs on another thread, so registry access and the shell command cannot delay
            // construction of the service.
            AsyncHelper.BeginExecute(CleanupFromInstallerSetup);
        }

        /// <summary>
        /// Does no work and completes at once, so a finished reply only shows that the service
        /// answered.
        /// </summary>
        public async Task Ping()
        {
        }

        public async Task RegisterForCallbacks(Message message)
        {
            // The subscriber comes from the incoming message, so only clients that call this
            // receive update and log callbacks.
            _callbackManager.AddSubscriber(message);
        }

        public void InvalidateUpdateTimerInterval()
        {
            _updateManager.UpdateTimerInterval();
        }

        public async Task FlushLogs(Message message)
        {
            LogC.Flush();
            // Flushing comes first, so subscribers reacting to the notification see the flushed
            // logs.
            _callbackManager.InvokeAll(p => p.Wrapper().SendLogsFlushed());
        }

        /// <summary>
        /// Call this asyncronhously!
        /// </summary>
        public async Task<bool> CheckForUpdates(string releaseStream, bool isUserInitiated, bool allowSameVersionForRepair, Message message)
        {
            // True only means the check was started without throwing right away; its outcome
            // reaches clients through the update event handlers below.
            Log.Info(LogCat, string.Format(ho.td.Hr(), releaseStream, isUserInitiated, allowSameVersionForRepair));
            try
            {
                _updateManager.CheckForUpdatesAsync(releaseStream, isUserInitiated, allowSameVersionForRepair);
                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, ho.td.F());
                return false;
            }
        }

        /// <summary>
        /// Returns false for a message that has not been authenticated.
        /// </summary>
        public async Task<bool> AddChromeExtensionKey(string userSID, string extensionID, Message message)
        {
            if (!_authenticator.IsAuthenticated(message))
                return false;

            try
            {
                ChromeData chromeData = new ChromeData(userSID);
                chromeData.InstallExtensionLegit(extensionID);
                return true;
            }
            catch (ChromeKeyAlreadyExists)
            {
                //this isn't an error per se.  No need to log.
                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, ho.td.F());
            }

            return false;
        }

        public async Task AddNativeMessageHostKeys(Message message)
        {
            if (!_authenticator.IsAuthenticated(message))
                return;

            try
            {
                using RegistryKey browserRootKey = RegistryHelper.GetKeyFromPath(ho.td.HS(), ho.td.F(), true);

                // The brand name is lower-cased, so the subkey name does not depend on how the
                // brand is capitalised.
                String extensionjson_key = ho.td.Hs() + Branding.Desktop.Config.Instance.BrandName.ToLower() + ho.td.HT();
                // Every manifest path is built under the application directory, one file per
                // browser.
                String extensionjson_rootFile = Path.Combine(AppInfo.AppDirectory, ho.td.Ht());
                String extensionjson_chrome = Path.Combine(extensionjson_rootFile, ho.td.HU());
                String extensionjson_firefox = Path.Combine(extensionjson_rootFile, ho.td.Hu());
                String extensionjson_opera = Path.Combine(extensionjson_rootFile, ho.td.HV());

                //chrome
                try
                {
                    using RegistryKey softwareKey = browserRootKey.OpenSubKey(ho.td.Hv(), true) ?? browserRootKey.CreateSubKey(ho.td.Hv(), RegistryKeyPermissionCheck.ReadWriteSubTree);
                    using RegistryKey googleKey = softwareKey.OpenSubKey(ho.td.HW(), true) ?? softwareKey.CreateSubKey(ho.td.HW(), RegistryKeyPermissionCheck.ReadWriteSubTree);
                    using RegistryKey chromeKey = googleKey.OpenSubKey(ho.td.Hw(), true) ?? googleKey.CreateSubKey(ho.td.Hw(), RegistryKeyPermissionCheck.ReadWriteSubTree);
                    using RegistryKey chromeProdKey = chromeKey.OpenSubKey(extensionjson_key, true) ?? chromeKey.CreateSubKey(extensionjson_key, RegistryKeyPermissionCheck.ReadWriteSubTree);
                    // Each level is opened writable or created when absent, so the chain works
                    // whether or not the path already exists. Each browser has its own try block,
                    // so a failure for one browser still lets the others be written.
                    chromeProdKey.SetValue(ho.td.F(), extensionjson_chrome, RegistryValueKind.String);
                }
                catch (Exception ex)
                {
                    Log.Exception(ho.td.HX(), ex, ho.td.Hx());
                }

                //firefox
                try
                {
                    using RegistryKey softwareKey = browserRootKey.OpenSubKey(ho.td.HY(), true) ?? browserRootKey.CreateSubKey(ho.td.HY(), RegistryKeyPermissionCheck.ReadWriteSubTree);
                    using RegistryKey mozillaKey = softwareKey.OpenSubKey(ho.td.Hw(), true) ?? softwareKey.CreateSubKey(ho.td.Hw(), RegistryKeyPermissionCheck.ReadWriteSubTree);
                    using RegistryKey firefoxProdKey = mozillaKey.OpenSubKey(extensionjson_key, true) ?? mozillaKey.CreateSubKey(extensionjson_key, RegistryKeyPermissionCheck.ReadWriteSubTree);
                    // Same open-or-create chain as above, with one fewer level before the product
                    // key.
                    firefoxProdKey.SetValue(ho.td.F(), extensionjson_firefox, RegistryValueKind.String);
                }
                catch (Exception ex)
                {
                    Log.Exception(ho.td.HX(), ex, ho.td.Hy());
                }

                //opera
                try
                {
                    using RegistryKey softwareKey = browserRootKey.OpenSubKey(ho.td.HZ(), true) ?? browserRootKey.CreateSubKey(ho.td.HZ(), RegistryKeyPermissionCheck.ReadWriteSubTree);
                    using RegistryKey operaKey = softwareKey.OpenSubKey(ho.td.Hz(), true) ?? softwareKey.CreateSubKey(ho.td.Hz(), RegistryKeyPermissionCheck.ReadWriteSubTree);
                    using RegistryKey operaProdKey = operaKey.OpenSubKey(ho.td.Hw(), true) ?? operaKey.CreateSubKey(ho.td.Hw(), RegistryKeyPermissionCheck.ReadWriteSubTree);
                    using RegistryKey operaProdKey2 = operaProdKey.OpenSubKey(extensionjson_key, true) ?? operaProdKey.CreateSubKey(extensionjson_key, RegistryKeyPermissionCheck.ReadWriteSubTree);
                    // This chain has one more level than the others before the product key gets
                    // its value.
                    operaProdKey2.SetValue(ho.td.F(), extensionjson_opera, RegistryValueKind.String);
                }
                catch (Exception ex)
                {
                    Log.Exception(ho.td.HX(), ex, ho.td.hA());
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ho.td.HX(), ex, ho.td.F());
            }
        }

        public async Task InvalidateLocale(string locale, Message message)
        {
            // Changes the language for this process only; nothing is sent back to subscribers.
            L.SetLanguage(locale);
        }

        public async Task InvalidateAccountType(Message message)
        {
            // The reload runs in the background, so the IPC call returns before the account is
            // reloaded.
            AsyncHelper.BeginExecute(() =>
            {
                try
                {
                    // The account is reloaded one second after the work item starts.
                    Sleeper.Sleep(1000);
                    Account.ReloadInstance();
                }
                catch (Exception ex)
                {
                    // Errors are only logged; the caller has already received its reply.
                    Log.Exception(LogCat, ex, ho.td.F());
                }
            });
        }

        public async Task<AuthResult> Authenticate(string token, Message message)
        {
            return _authenticator.Authenticate(token, message);
        }

        private bool _updateManager_AllowCheckForUpdate(bool isUserAction)
        {
            // Starts at true and ANDs each subscriber's answer. With no subscribers the check is
            // allowed. Answers true, false, true give false.
            bool allow = true;
            _callbackManager.InvokeAll(p => allow &= p.Wrapper().UpdaterAllowCheckingForUpdates(isUserAction));
            return allow;
        }

        private void _updateManager_CheckingForUpdates(bool isUserAction)
        {
            // This and the following void handlers forward the update manager's event unchanged to
            // every subscriber.
            _callbackManager.InvokeAll(p => p.Wrapper().UpdaterCheckingForUpdates(isUserAction));
        }

        private void _updateManager_UpdatesFound(bool isUserAction)
        {
            _callbackManager.InvokeAll(p => p.Wrapper().UpdaterUpdatesFound(isUserAction));
        }

        private void _updateManager_NoUpdateRequired(bool isUserAction)
        {
            _callbackManager.InvokeAll(p => p.Wrapper().UpdaterNoUpdateRequired(isUserAction));
        }

        private bool _updateManager_AllowUpdate(bool isUserAction)
        {
            // Same veto rule as the check permission: one false from any subscriber blocks the
            // update.
            bool allow = true;
            _callbackManager.InvokeAll(p => allow &= p.Wrapper().UpdaterAllowUpdate(isUserAction));
            return allow;
        }

        private void _updateManager_ApplyingUpdate(bool isUserAction)
        {
            _callbackManager.InvokeAll(p => p.Wrapper().UpdaterApplyingUpdate(isUserAction));
        }

        private void _updateManager_UpdateStatusChanged(bool isUserAction, double progress, UpdateProgressStatus status)
        {
            _callbackManager.InvokeAll(p => p.Wrapper().UpdaterUpdateStatusChanged(isUserAction, progress, status));
        }

        private void _updateManager_UpdateFailed(bool isUserAction, string errorMessage)
        {
            _callbackManager.InvokeAll(p => p.Wrapper().UpdaterUpdateFailed(isUserAction, errorMessage));
        }

        private void _updateManager_UpdatedSuccessfully(bool isUserAction)
        {
            _callbackManager.InvokeAll(p => p.Wrapper().UpdaterUpdatedSuccessfully(isUserAction));
        }

        /// <summary>
        /// Removes a value named after the setup task from a machine-wide registry path. It looks
        /// in one registry view first, and on a 64-bit OS in the other view only if nothing was
        /// removed. The shell command runs only after a value was deleted.
        /// </summary>
        private void CleanupFromInstallerSetup()
        {
            try
            {
                string keyName = Branding.Desktop.Config.Instance.BrandCompleteSetupTaskName;
                string srcRegPath = ho.td.GH();
                bool removed = false;

                using (var key = RegistryWOW6432.OpenSubKeyWow6432(Registry.LocalMachine, srcRegPath, true, true))
                {
                    // A missing key or value list gives null here, which is why the test compares
                    // against true.
                    bool? exists = key?.GetValueNames()?.Contains(keyName);
                    if (exists == true)
                    {
                        key.DeleteValue(keyName);
                        removed = true;
                        Log.Info(LogCat, ho.td.Gh() + keyName + ho.td.GI());
                    }
                }

                if (Platform.Is64BitOS && !removed)
                {
                    // The last argument selects the other registry view from the first attempt.
                    using (var key = RegistryWOW6432.OpenSubKeyWow6432(Registry.LocalMachine, srcRegPath, true, false))
                    {
                        bool? exists = key?.GetValueNames()?.Contains(keyName);
                        if (exists == true)
                        {
                            key.DeleteValue(keyName);
                            removed = true;
                            Log.Info(LogCat, ho.td.Gi() + keyName + ho.td.GI());
                        }
                    }
                }

                // With no value removed in either view, the shell command is skipped.
                if (!removed)
                    return;

                Shell.Exec(ho.td.GJ(), null, true, ho.td.Gj() + keyName + ho.td.GK());

                Log.Info(LogCat, ho.td.Gk() + keyName + ho.td.GL());
            }
            catch (Exception ex)
            {
                // Any failure in the cleanup is logged and not passed on, because this runs
                // detached from the constructor.
                Log.Exception(LogCat, ex, ho.td.Gl());
            }
        }
    }
}
