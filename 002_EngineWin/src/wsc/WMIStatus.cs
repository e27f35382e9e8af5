/*
 * Wraps XP-era antivirus and anti-spyware status reporting. Both private writers throw
 * NotSupportedException, so the public calls end in a logged exception, or in a thrown one for
 * UninstallXP.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Utilizr;
using Utilizr.Info;
using Utilizr.Logging;
using Branding.Desktop;

namespace Engine.Win.wsc
{
	public class WMIStatus
	{
		private static void WriteAVStatusXP(Guid guid, string companyName, string productVersion, string displayName, string productExe, bool? productUptoDate, bool? onAccessEnabled)
		{
			throw new NotSupportedException(SSDefaults.MESSAGE_ERROR_REDUNDANT_XP_CALL);
		}

		private static void WriteAntiSpywareStatusXP(Guid guid, string companyName, string productVersion, string displayName, string productExe, bool? enabled, bool? productUpToDate)
		{
			throw new NotSupportedException(SSDefaults.MESSAGE_ERROR_REDUNDANT_XP_CALL);
		}

		public static void InstallXP()
		{
			// Returns at once on XP or lower; on later systems it reports the product as disabled
			// and out of date, and logs any failure.
			if (Platform.IsXPOrLower)
				return;
			try
			{
				UpdateStateXP(false, false);
			}
			catch (Exception e)
			{
				Log.Exception(SSDefaults.WMI_STATUS_LOGCAT, e);
			}
		}

		public static void UpdateStateXP(bool? enabled, bool? upToDate)
		{
			// This line sits outside both try blocks, so a Guid string that does not parse throws
			// to the caller; InstallXP catches and logs it.
			var guid = new Guid(Loadable<Config>.Instance.Guid);
			var path = Path.Combine(AppInfo.AppDirectory, $"{Loadable<Config>.Instance.BrandName}Installer.exe");

			try
			{
				// Each writer has its own try block, so a failure here still lets the anti-spyware
				// write run; the flag order differs between the two signatures.
				WriteAVStatusXP(guid, Loadable<Config>.Instance.BrandName, SSApp.VERSION_STRING, Loadable<Config>.Instance.BrandName, path, upToDate, enabled);
			}
			catch (Exception e)
			{
				Log.Exception(SSDefaults.WMI_STATUS_LOGCAT, e);
			}
			try
			{
				WriteAntiSpywareStatusXP(guid, Loadable<Config>.Instance.BrandName, SSApp.VERSION_STRING, Loadable<Config>.Instance.BrandName, path, enabled, upToDate);
			}
			catch (Exception e)
			{
				Log.Exception(SSDefaults.WMI_STATUS_LOGCAT, e);
			}
		}

		public static void UninstallXP()
		{
			throw new NotSupportedException(SSDefaults.MESSAGE_ERROR_REDUNDANT_XP_CALL);
		}
	}

}
