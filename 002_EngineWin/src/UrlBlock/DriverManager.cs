/*
 * Installs, checks and removes the kernel filter driver that EventFilter opens by DriverName. The
 * bundled driver file is chosen by OS version and architecture from the app's driver folder,
 * copied into the Windows drivers folder and registered through NFAPI. IsDriverInstalled counts a
 * driver whose MD5 differs from the bundled copy as not installed. Install and Uninstall run their
 * private workers inside a DisableRedirectionFS scope, so the file steps happen within it.
 */
using System;
using System.IO;
using System.Linq;
using nfapinet;
using Utilizr;
using Utilizr.FileSystem;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Windows;
using OperatingSystem = Utilizr.Info.OperatingSystem;

namespace Engine.Win.UrlBlock
{
	public static class DriverManager
	{
		private static readonly string _baseDir = PathHelper.Combine(AppInfo.AppDirectory, "driver");
		private const string DRIVER_FILE_NAME = "webshieldfilter.sys";

		private static readonly string _driverWinPath = Path.Combine(StringEx.ExpandVars(@"%windir%\System32\drivers"), DRIVER_FILE_NAME);

		/// <summary>
		/// The same name keys the service lookup, the WMI query, driver registration and nf_init in
		/// EventFilter.
		/// </summary>
		public static string DriverName
		{
			get { return Utilizr.Windows.ServiceUtil.URL_BLOCK_SERVICE; }
		}

		/// <summary>
		/// Returns true only when all three checks pass. The driver file must exist with the same
		/// MD5 as the bundled copy, WMI root\wmi must have an NFDriver_UInfo instance keyed by
		/// DriverName, and the service must be installed.
		/// </summary>
		public static bool IsDriverInstalled()
		{
			using (new DisableRedirectionFS())
			{
				if (!File.Exists(_driverWinPath))
					return false;
				
				//Driver is installed, check if the driver needs to be upgraded
				if (RequiresUpgrade())
				{
					Log.Info(DriverManager.DriverName, "Driver needs to be upgraded");
					return false;
				}
			}

			string query = "select * from NFDriver_UInfo where __RelPath = 'NFDriver_UInfo.key=\"" + DriverName + "\"'";
			dynamic mgmtClass = COMObject.CreateObject("WbemScripting.SWbemLocator");
			using (mgmtClass)
			{
				dynamic service = mgmtClass.ConnectServer("LocalHost", @"root\wmi");
				dynamic qry = service.ExecQuery(query);
				if (qry.Count <= 0)
					return false;
			}

			if (!Utilizr.Windows.ServiceUtil.IsInstalled(DriverName))
				return false;

			return true;
		}

		/// <summary>
		/// Example: 64-bit Windows reporting WindowsVista_7 gives
		/// driver\2000\xp\x64\webshieldfilter.sys. OS values not named in the switch keep w10, and
		/// versions below Windows2000 use driver\w2k\&lt;arch&gt; instead.
		/// </summary>
		private static string DriverSourceFile()
		{
			string arch = Platform.Is64BitOS ? "x64" : "x86";
			string os = "2000";
			string win5x = "w10";
			switch (Platform.OSVersion)
			{
				case OperatingSystem.Windows2000:
					win5x = "w2k";
					break;
				case OperatingSystem.WindowsXP_Vista:
				case OperatingSystem.WindowsVista_7:
					win5x = "xp";
					break;
				case OperatingSystem.Windows7_8:
					win5x = "w10";
					break;
			}

			string src = "";
			if (Platform.OSVersion < OperatingSystem.Windows2000)
				src = PathHelper.Combine(_baseDir, "w2k", new[] {arch, DRIVER_FILE_NAME});
			else
				src = PathHelper.Combine(_baseDir, os, new[] {win5x, arch, DRIVER_FILE_NAME});
			return src;
		}

		//Requires upgrade if hash doesnt match
		private static bool RequiresUpgrade()
		{
			// Files are compared only when a driver is installed. Reading the bundled file throws
			// if it is missing, and the exception reaches the caller.
			string localDriverPath = DriverSourceFile();
			if (File.Exists(_driverWinPath))
			{
				string installedMd5 = Utilizr.Crypto.Hash.MD5(File.ReadAllBytes(_driverWinPath));
				string bundledMd5 = Utilizr.Crypto.Hash.MD5(File.ReadAllBytes(localDriverPath));
				if (installedMd5 != bundledMd5)
					return true;
			}
			return false;
		}

		private static void _install()
		{
			string src = DriverSourceFile();
			Log.Info(DriverManager.DriverName, "Installer using source file: " + src);

			// If the hashes match, the installed file stays and is only unregistered, so the
			// register call below starts fresh. If they differ, Uninstall deletes the file first,
			// which lets File.Copy succeed, since Copy without overwrite throws on an existing
			// target.
			bool install = true;
			if (File.Exists(_driverWinPath))
			{
				if (RequiresUpgrade())
				{
					Uninstall();
				}
				else
				{
					NFAPI.nf_unRegisterDriver(DriverManager.DriverName);
					install = false;
				}
			}

			if (install)
				File.Copy(src, _driverWinPath);
			
			Log.Info(DriverManager.DriverName, "Registering driver " + DriverName);

			//Register the driver in the system
			var status = NFAPI.nf_registerDriver(DriverName);
			// A failed registration is logged and surfaces as UrlDriverException, and a file
			// already copied stays in place.
			if (status != NF_STATUS.NF_STATUS_SUCCESS)
			{
				string msg = String.Format("Unable to register driver (exit status {0}).", status);
				Log.Error(DriverManager.DriverName, msg);
				throw new UrlDriverException(msg);
			}

			Log.Info(DriverManager.DriverName, DriverName + " driver installed");
		}

		public static void Install()
		{
			using (new DisableRedirectionFS())
			{
				_install();
			}
		}

		private static void _uninstall()
		{
			try
			{
				// A stop failure is only logged, so unregistering and deleting the file still run.
				Utilizr.Windows.ServiceUtil.StopServiceWait(DriverName);
			}
			catch (Exception ex)
			{
				Log.Exception("URLDRIVER", ex, "");
			}

			NFAPI.nf_unRegisterDriver(DriverName);
			File.Delete(StringEx.ExpandVars(@"%windir%\System32\drivers\" + DRIVER_FILE_NAME));
		}

		public static void Uninstall()
		{
			using (new DisableRedirectionFS())
			{
				_uninstall();
			}
		}
	}

	public class UrlDriverException : Exception
	{
		public UrlDriverException(string msg)
			: base(msg)
		{
		}
	}
}
