/*
 * Exposes OpenVPN process control, the killswitch and a DNS registry tweak over IPC. Every call
 * except Ping, RegisterForCallbacks and Authenticate first checks the message with the
 * Authenticator and returns a failure value if that check fails. The DNS priority change is tried
 * in the constructor and again before each OpenVPN launch until it succeeds once. Errors are
 * logged and reported through return values instead of being thrown to the client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using Microsoft.Win32;
using Utilizr;
using Utilizr.IPC;
using Utilizr.Logging;
using Utilizr.OpenVPN;
using Utilizr.Serialisation;
using Utilizr.VPN;

namespace Engine.Win.ipc.VPN
{
    public class VpnService : IVpnService
    {
        public const string ADDRESS = "net.pipe://localhost/jdiss/vpnservice";
        private const string LOG_CAT = "openvpnservice";
        internal const string KEY = "VPN_SERVICE_AUTH_KEY_PLACEHOLDER";

        private readonly ServiceCallbackManager<IVpnServiceCallbacks> _callbackManager;
        /// <summary>
        /// Set only after PrioritiseVpnDns finds the entry and rewrites the value; until then every
        /// call tries again.
        /// </summary>
        private bool _dnsPrioritySet;
        private Authenticator<IVpnServiceCallbacks> _authenticator;
        private Killswitch _killswitch;
        
        public VpnService()
        {
            _authenticator = new Authenticator<IVpnServiceCallbacks>(KEY, LOG_CAT, true);
            // Runs before the callback manager and killswitch exist, but it uses only the registry
            // and the log.
            PrioritiseVpnDns();
            _callbackManager = new ServiceCallbackManager<IVpnServiceCallbacks>();
            _killswitch = new Killswitch(Loadable<Branding.Desktop.Config>.Instance.BrandDisplayName);
        }

        public async Task Ping()
        {
        }

        /// <summary>
        /// Adds the caller as a subscriber without checking authentication.
        /// </summary>
        public async Task RegisterForCallbacks(UiPath.CoreIpc.Message message)
        {
            _callbackManager.AddSubscriber(message);
        }
	    
        /// <summary>
        /// An unauthenticated caller gets a plain completed task with no error, so it cannot tell
        /// that nothing was stopped.
        /// </summary>
        public async Task StopOpenVPN(UiPath.CoreIpc.Message message)
        {
            if (!_authenticator.IsAuthenticated(message))
                return;
            try
            {
                Log.Info(LOG_CAT, "StopOpenVPN called");
			    ProcessManager.StopAllOpenVPNProcesses();
            }
            catch (Exception e)
            {
                Log.Exception(LOG_CAT, e, nameof(StopOpenVPN));
            }
        }

        public async Task<AuthResult> Authenticate(string token, UiPath.CoreIpc.Message message)
        {
            return _authenticator.Authenticate(token, message);
        }

        /// <summary>
        /// Returns -1 when unauthenticated or when the launch throws; otherwise it returns whatever
        /// LaunchOpenVPN returns. The port is fixed at 1194 whatever the mode.
        /// </summary>
        public async Task<int> RunOpenVpn(UiPath.CoreIpc.Message message, string host, string caFile, string mode = "udp", int pingTimeout = 30, string upScript = null, string downScript = null)
        {
            if (!_authenticator.IsAuthenticated(message))
            {
                return -1;
            }
            
            PrioritiseVpnDns();

            try
            {
                Log.Info(LOG_CAT, $"RunOpenVpn: host {host}, mode {mode}, pingTimeout {pingTimeout}, upScript {upScript}, downScript {downScript}");
                return ProcessManager.LaunchOpenVPN(host, caFile, mode, 1194, pingTimeout, upScript, downScript);
            }
            catch (Exception e)
            {
                Log.Exception(LOG_CAT, e, nameof(RunOpenVpn));
            }

            return -1;
        }

        public async Task<int> RunOpenVpnWithConfigFile(UiPath.CoreIpc.Message message, string host, string configFile, string upScript = null, string downScript = null)
        {
            if (!_authenticator.IsAuthenticated(message))
            {
                return -1;
            }

            PrioritiseVpnDns();
            
            try
            {
                Log.Info(LOG_CAT, "RunOpenVpnWithConfigFile: host " + host + ", configFile " + configFile + ", upScript " + upScript + ", downScript " + downScript);
                // Launches with a ping timeout of 30, port 1194 and "udp" alongside the given
                // config file.
                return ProcessManager.LaunchOpenVPNWithConfig(host, configFile, upScript, downScript, 30, null, 1194, "udp");
            }
            catch (Exception e)
            {
                Log.Exception(LOG_CAT, e, nameof(RunOpenVpnWithConfigFile));
            }
            
            return -1;
        }

        public async Task<VpnIpcResult> EnableKillswitch(UiPath.CoreIpc.Message message, HostEntry[] hostEntries, ADDR_AND_MASK[] remoteAddrs, ADDR_AND_MASK[] localAddrs, bool persistReboot)
        {
            if (!_authenticator.IsAuthenticated(message))
                return VpnIpcResult.Unauthenticated();

            try
            {
                // The brand name with "Shield" appended is the name handed to Engage.
                _killswitch.Engage(hostEntries, remoteAddrs, localAddrs, persistReboot, Loadable<Branding.Desktop.Config>.Instance.BrandName+"Shield");
                return new VpnIpcResult();
            }
            catch (Exception e)
            {
                Log.Exception(LOG_CAT, e, nameof(EnableKillswitch));
                var result = new VpnIpcResult { ErrorCode = -1, ErrorMessage = e.Message };
                // ErrorCode stays -1 for ordinary exceptions and takes the native Windows code
                // when the failure is a Win32Exception.
                if (e is System.ComponentModel.Win32Exception win32) result.ErrorCode = win32.NativeErrorCode;

                return result;
            }
        }

        public async Task<VpnIpcResult> DisableKillswitch(UiPath.CoreIpc.Message message)
        {
            if (!_authenticator.IsAuthenticated(message))
                return VpnIpcResult.Unauthenticated();

            try
            {
                _killswitch.Disengage();
                return new VpnIpcResult();
            }
            catch (Exception e)
            {
                Log.Exception(LOG_CAT, e, nameof(DisableKillswitch));
                var result = new VpnIpcResult { ErrorCode = -1, ErrorMessage = e.Message };
                if (e is System.ComponentModel.Win32Exception win32) result.ErrorCode = win32.NativeErrorCode;

                return result;
            }

        }

        /// <summary>
        /// A failed check returns ErrorCode -1 or the Win32 native code, with IsEnabled left false.
        /// </summary>
        public async Task<KillSwitchStatusResult> IsKillswitchEnabled(UiPath.CoreIpc.Message message)
        {
            if (!_authenticator.IsAuthenticated(message))
                return KillSwitchStatusResult.Unauthenticated();

            try
            {
                return new KillSwitchStatusResult { IsEnabled = _killswitch.IsEngaged() };
            }
            catch (Exception e)
            {
                Log.Exception(LOG_CAT, e, nameof(IsKillswitchEnabled));
                var result = new KillSwitchStatusResult { ErrorCode = -1, ErrorMessage = e.Message };
                if (e is System.ComponentModel.Win32Exception win32) result.ErrorCode = win32.NativeErrorCode;

                return result;
            }
        }
	    
        private void PrioritiseVpnDns()
        {
            if (_dnsPrioritySet)
                return;

            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\Dnscache\Parameters", true))
                {
                    if (key == null)
                        return;

                    // "as string[]" gives null when the value is missing or is not a multi-string,
                    // and the next check treats that as nothing to do.
                    List<string> strings = (key.GetValue("ServerPriorityTimeLimit") as string[])?.ToList();
                    if (strings == null || !strings.Remove("0.0.0.0"))
                        return;

                    // Written back as MultiString so the value keeps its original registry type.
                    strings.Insert(0, "0.0.0.0");
                    key.SetValue("ServerPriorityTimeLimit", strings.ToArray(), RegistryValueKind.MultiString);
                }
            }
            catch (Exception e)
            {
                Log.Exception(LOG_CAT, e, nameof(PrioritiseVpnDns));
                // Returning here leaves _dnsPrioritySet false, so a failed write is tried again
                // later.
                return;
            }

            _dnsPrioritySet = true;
        }
    }
}
