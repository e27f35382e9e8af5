using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using Newtonsoft.Json;
using Utilizr;
using Utilizr.FileSystem;
using Utilizr.Info;
using Utilizr.Async;
using Utilizr.Logging;
using Utilizr.Rest;
using Utilizr.VPN;
using Utilizr.VPN.Providers;
using Utilizr.VPN.RasSharp;
using Branding.Desktop;
using CyleRia;
using CyleRia.Api;
using CyleRia.Api.Requests;
using CyleRia.User;
using SharedDesktop;
using SharedDesktop.UI;

namespace Engine.Win
{
    /// <summary>
    /// Entry point for the shared AppState; the VERSION_* constants feed the version string
    /// reported to the AppState and to Security Center.
    /// </summary>
    public class SSApp
    {
		public const int VERSION_MAJOR = 5;
		public const int VERSION_MINOR = 15;
		public const int VERSION_BUILD = 69;
		public const string ASSEMBLY_VERSION = "5.15.69.0";
		/// <summary>
		/// For example 5, 15 and 69 give "5.15.69"; the revision part of ASSEMBLY_VERSION is left
		/// out.
		/// </summary>
		public static string VERSION_STRING { get { return string.Format("{0}.{1}.{2}", VERSION_MAJOR, VERSION_MINOR, VERSION_BUILD); } }
		public static Version Version { get { return new Version(VERSION_MAJOR, VERSION_MINOR, VERSION_BUILD); } }

		static object APPSTATE_LOCK = new object();
		static AppState _appState;
		public static AppState AppState
		{
			get
			{
				// Double-checked lock: the outer check skips locking once built, the inner check
				// stops a second thread that waited on the lock from building another AppState.
				if (_appState == null)
				{
					lock (APPSTATE_LOCK)
					{
						if (_appState != null)
							return _appState;

						// First things first. Get rid of any threading issues on loadables and
						// set up appstate with a working ivpn controller too:
						PreloadLoadables();

                        // This is only required for when we are using the external sideloaded brand
                        CheckValidBranding();

                        // OpenVPN is always offered; IKEv2 is added only when the RAS pieces can
                        // be constructed.
                        var vpnProviders = new List<IVPNProvider>()
                        {
                            new OpenVPNProvider(OpenVpnProviderConfig.FromConfigFileHandler(VpnConfigHandlers.OvpnConfigFileHandler), new SSOpenVpnHelper()),
                        };

                        // The IKEv2 provider's entry name is the brand name plus a fixed postfix,
                        // so branding must be resolved before this point.
                        if (Platform.IsWin7OrHigher)
                        {
                            try
                            {
                                // if IKEv2 stuff is not installed yet, this blows up:
                                var dummyInstance = new IkevVpn();

                                // If we have IKEv2 functionality, add the provider here:
                                vpnProviders.Add(new RasNativeProvider($"{Loadable<Config>.Instance.BrandName}{SSDefaults.IPSEC_ENTRY_NAME_POSTFIX}"));
                            }
                            catch (Exception ikev2Ex)
                            {
                                // A missing IKEv2 install is logged and skipped so the app still
                                // starts with OpenVPN only.
                                Log.Exception(ikev2Ex);
                            }
                        }

						// Get rid of any threading issues on loadables and set up appstate:
						_appState = new AppState(Version, new VPNController(VpnConfigHandlers.UserPassHandler, true, vpnProviders.ToArray()));

						// Set up app center error handling for the API client:
						AddApiHooks();
					}
				}

				// After the first build every caller gets the same instance.
				return _appState;
			}
		}

		// Waits for all to be loaded before setting up the app state. This is a workaround to Loadable initialisers
		// being static and therefore blocking:
		static void PreloadLoadables()
		{
			// Each Loadable instance is touched on its own worker so their static initialisers run
			// in parallel; printing is only there to force the load.
			var readyTasks = new List<IAsyncResult>();

			readyTasks.Add(AsyncHelper.BeginExecute(() =>
			{
				Console.WriteLine(Loadable<Config>.Instance);
			}));
			readyTasks.Add(AsyncHelper.BeginExecute(() =>
			{
				Console.WriteLine(Loadable<ApiCredentials>.Instance);
			}));
			readyTasks.Add(AsyncHelper.BeginExecute(() =>
			{
				Console.WriteLine(Loadable<SharedDesktop.Settings>.Instance);
			}));
			readyTasks.Add(AsyncHelper.BeginExecute(() =>
			{
				Console.WriteLine(Loadable<CyleRia.User.Details>.Instance);
			}));
			readyTasks.Add(AsyncHelper.BeginExecute(() =>
			{
				Console.WriteLine(Loadable<Account>.Instance);
			}));
			readyTasks.Add(AsyncHelper.BeginExecute(() =>
			{
				Console.WriteLine(Loadable<UIState>.Instance);
			}));

			try
			{
				// Failures while waiting are only logged, so AppState construction goes ahead even
				// if one Loadable failed.
				AsyncHelper.WaitComplete(readyTasks);
			}
			catch (Exception ex)
			{
				Log.Exception(ex);
			}
		}

		/// <summary>
		/// Fills in a missing brand from the running executable's name, for example
		/// "AcmeInstaller.exe" gives "Acme", then persists it and reloads the config.
		/// </summary>
		private static void CheckValidBranding()
		{
			// No race condition since there's only one static AppState property for all apps, unlike Mac
			if (!StringEx.IsNullOrEmpty(Loadable<Config>.Instance.BrandName))
				return;

			var config = Loadable<Config>.Instance;

			Log.Info("Copying Install Executable");
			// If the file name lacks "Installer.exe" the whole file name becomes the brand name.
			var brandName = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName).Replace("Installer.exe", string.Empty);

			config.BrandName = brandName;
			if (StringEx.IsNullOrEmpty(config.BrandDisplayName))
				config.BrandDisplayName = brandName;
			if (StringEx.IsNullOrEmpty(config.BrandUrl))
				config.BrandUrl = $"{brandName.ToLower()}.com";
			if (StringEx.IsNullOrEmpty(config.ApiServiceUrl))
				config.ApiServiceUrl = $"https://api.{brandName.ToLower()}.com";

			// deserialized from brand overrides, override again with string instead:
			var configStr = JsonConvert.SerializeObject(config);

			// A failed write is ignored; the reload and the empty-name check below decide the
			// outcome.
			try
			{
				File.WriteAllText(Path.Combine(AppInfo.AppDirectory, "brandOverride.config"), configStr);
			}
			catch (Exception)
			{
			}
			// Reloads so Loadable<Config> picks up the override file just written.
			Loadable<Config>.ReloadInstance();

			// If it's still not working, it's unrecoverable:
			if (StringEx.IsNullOrEmpty(Loadable<Config>.Instance.BrandName))
				Environment.Exit(-1);
		}

		/// <summary>
		/// Runs inside the AppState lock while _appState is already set, so reading AppState here
		/// does not recurse.
		/// </summary>
		private static void AddApiHooks()
		{
			AppState.APIClient.AuthenticationError += (sender, args) =>
			{
				var contextCustom = new Dictionary<string, string>();
				contextCustom["Response code"] = string.Format("Api Auth Failure: {0}", args.Code);
				contextCustom["Failure details"] = string.Format("Code: {0}, Message: {1}", args.Code, args.Message);
				AppCenterHelper.TrackEvent("Api error", contextCustom);
			};
			AppState.APIClient.AnyHttpError += (sender, args) =>
			{
				var contextCustom = new Dictionary<string, string>();
				contextCustom["Response code"] = string.Format("Api HTTP Failure: {0}", args.StatusCode);
				contextCustom["Failure details"] = string.Format("Code: {0}, Response: {1}", args.StatusCode, args.Response);
				contextCustom["Request endpoint"] = args.RequestEndpoint;
				AppCenterHelper.TrackEvent("Api Http error", contextCustom);
			};
			AppState.APIClient.AnySlowRequest += (sender, args) =>
			{
				var contextCustom = new Dictionary<string, string>();
				contextCustom["Request endpoint"] = args.RequestEndpoint;
				string sectorBucket = Constants.SLOW_API_0_4S;

				// Buckets by upper bound inclusive, for example 4000 ms goes to 0-4s, 4001 ms to
				// 4-6s, 20001 ms to 20+.
				long ms = args.RequestTime;
				if (ms <= 4000)
					sectorBucket = Constants.SLOW_API_0_4S;
				else if (ms <= 6000)
					sectorBucket = Constants.SLOW_API_4_6S;
				else if (ms <= 10000)
					sectorBucket = Constants.SLOW_API_6_10S;
				else if (ms <= 20000)
					sectorBucket = Constants.SLOW_API_10_20S;
				else if (ms > 20000)
					sectorBucket = Constants.SLOW_API_20PLUS;

				contextCustom["Request endpoint"] = args.RequestEndpoint;
				AppCenterHelper.TrackEvent("Slow API " + sectorBucket, contextCustom);
				Log.Info("AnyApi", "{0} Request was slow: {1} ms", args.RequestEndpoint, args.RequestTime);
			};
		}
	}

}
