/*
 * Routes OpenVPN start and stop work through an IPC client to a VPN service, so the base OpenVPN
 * helper's connect and kill steps run in that service rather than in this process. Each override
 * blocks on the IPC call, catches any exception and passes the result to the optional callback
 * instead of throwing.
 */
using System;
using Utilizr.VPN;
using System.ServiceModel;
using Engine.Win.ipc.VPN;

namespace Engine.Win
{
	public class SSOpenVpnHelper : AbstractOpenVPNHelper
	{
		string _upScript;
		string _downScript;

		/// <summary>
		/// Both scripts default to null and are passed unchanged to every start call.
		/// </summary>
		public SSOpenVpnHelper(string upScript = null, string downScript = null)
		{
			_upScript = upScript;
			_downScript = downScript;
		}

		protected override void ConnectWorkWithCA(string host, string caFilePath, string mode, int ovpnPort, ConnectWorkCallback callback = null)
		{
			Exception ex = null;
			// Stays -1 when the IPC call fails, so the callback gets -1 together with the
			// exception.
			var port = -1;

			try
			{
				ipc.IpcClients.EndInvoke(
					ipc.IpcClients.Invoke((IVpnService vpn) =>
					{
						port = vpn.Wrapper().RunOpenVpn(host, caFilePath, mode, 30, _upScript, _downScript);
					})
				);
			}
			catch (Exception e)
			{
				ex = e;
			}

			callback?.Invoke(new CallbackHandlerArgs { Port = port }, ex);
		}

		protected override void ConnectWorkWithConfig(string host, string configFile, string mode, int ovpnPort, ConnectWorkCallback callback = null)
		{
			Exception ex = null;
			var port = -1;

			try
			{
				ipc.IpcClients.EndInvoke(
					ipc.IpcClients.Invoke((IVpnService vpn) =>
					{
						port = vpn.Wrapper().RunOpenVpnWithConfigFile(host, configFile, _upScript, _downScript);
					})
				);
			}
			catch (Exception e)
			{
				ex = e;
			}

			callback?.Invoke(new CallbackHandlerArgs { Port = port }, ex);
		}

		protected override void KillAllOpenVPNConnectionsWork(KillConnectionCallback callback = null)
		{
			Exception ex = null;

			try
			{
				ipc.IpcClients.EndInvoke(
					ipc.IpcClients.Invoke((IVpnService vpn) =>
					{
						vpn.Wrapper().StopOpenVPN();
					})
				);
			}
			catch (Exception e)
			{
				ex = e;
			}

			callback?.Invoke(ex);
		}

	}
}
